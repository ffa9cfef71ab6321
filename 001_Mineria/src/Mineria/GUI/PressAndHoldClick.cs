using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// The receiver of PressAndHold's FireAction on a held button: each one is a click on the
	/// button, so its click handler runs again while the button is held (and sees IsHolding).
	/// </summary>
	public class PressAndHoldClick : MonoBehaviour
	{
		private void FireAction()
		{
			UIEventListener listener = GetComponent<UIEventListener>();
			if (listener != null && listener.onClick != null)
			{
				listener.onClick(gameObject);
			}
		}
	}
}
