using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Changes the alpha of the sprite, useful for pulsing fadeing in and out.
	/// </summary>
	public class SpriteAlphaAnimation : MonoBehaviour
	{
		/// <summary>
		///	The alpha the animation is based at.
		/// </summary>
		public float From = 1.0f;

		/// <summary>
		///	The alpha the animation gets to.
		/// </summary>
		public float To = 1.0f;

		/// <summary>
		/// The period(time) of the animation.
		/// </summary>
		public float Period = 1.0f;
		
		
		private SpriteRenderer _render;

		
		
		private void Start()
		{
			// A SpriteRenderer on the same object is required, because Update uses it without a
			// check.
			_render = GetComponent<SpriteRenderer>();
		}
		
		private void Update()
		{
			// Same triangle wave as ScaleAnimation: From to To over the first half of each Period,
			// then back over the second half.
			int iteration = (int) (Time.time / Period);
			float timeElapsed = Time.time - Period*iteration;

			// Only alpha changes. The colour channels are kept.
			Color color = _render.color;
			if (timeElapsed < Period/2)
			{	
				color.a = Mathf.Lerp(From, To, timeElapsed/(Period/2));
			}
			else
			{
				color.a = Mathf.Lerp(From, To, 2-timeElapsed/(Period/2));
			}
			_render.color = color;
		}
	}
}
