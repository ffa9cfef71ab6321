/*
 * At Start, puts DefaultSprite on the object's SpriteRenderer when both exist, then disables
 * itself so it never updates.
 */
using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Sets the default sprite.
	/// </summary>
	public class SetDefaultSprite : MonoBehaviour
	{
		public Sprite DefaultSprite;

		private void Start()
		{
			if (DefaultSprite != null)
			{
				SpriteRenderer renderer = GetComponent<SpriteRenderer>();
				if (renderer != null)
				{
					renderer.sprite = DefaultSprite;
				}
			}
			enabled = false;
		}
	}
}
