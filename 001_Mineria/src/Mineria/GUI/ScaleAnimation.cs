/*
 * Pulses the object's scale in a triangle wave. During the first half of each Period the per-axis
 * factor rises from MinScale to MaxScale, and during the second half it falls back; the factor
 * multiplies the scale captured at Start.
 */
using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Scale animation.
	/// </summary>
	public class ScaleAnimation : MonoBehaviour
	{
		/// <summary>
		/// The period(time) of the animation.
		/// </summary>
		public float Period = 1.0f;
		public Vector3 MinScale = Vector3.one;
		public Vector3 MaxScale = Vector3.one;
		
		private Vector3 _baseScale;
		
		
		private void Start()
		{
			_baseScale = transform.localScale;
		}
		
		private void Update()
		{
			int iteration = (int) (Time.time / Period);
			// Phase comes from global time, so with Period 1 at time 3.75 the elapsed part is 0.75
			// and the factor is Lerp(Min, Max, 2 - 1.5), the midpoint.
			float timeElapsed = Time.time - Period*iteration;
			if (timeElapsed < Period/2)
			{	
				transform.localScale = new Vector3(_baseScale.x*Mathf.Lerp(MinScale.x, MaxScale.x, timeElapsed/(Period/2)),
					                              _baseScale.y*Mathf.Lerp(MinScale.y, MaxScale.y, timeElapsed/(Period/2)),
					                              _baseScale.z*Mathf.Lerp(MinScale.z, MaxScale.z, timeElapsed/(Period/2)));
			}
			else
			{
				transform.localScale = new Vector3(_baseScale.x*Mathf.Lerp(MinScale.x, MaxScale.x, 2-timeElapsed/(Period/2)),
					                              _baseScale.y*Mathf.Lerp(MinScale.y, MaxScale.y, 2-timeElapsed/(Period/2)),
					                              _baseScale.z*Mathf.Lerp(MinScale.z, MaxScale.z, 2-timeElapsed/(Period/2)));
			}
		}
	}
}
