using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The icon of a map marker: the object's sprite array shows the marker's type.
/// </summary>
public sealed class lk : UIControl
{
	public lk(GameObject icon, MailMessage message) : base(icon)
	{
		UISpriteArray sprites = icon.GetComponent<UISpriteArray>();
		if (sprites != null)
		{
			sprites.Index = message.Type;
		}
	}
}
