using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Shrinks the gameobject on it's current scale to nothing
	/// and then destroys it.
	/// </summary>
	public class ShrinkAndDestroy : MonoBehaviour
	{
		/// <summary>
		///	Seconds.
		/// </summary>
		public float TimeToShrink = 0.5f;

		private Vector3 _startScale;
		private float _startTime = -1;
		
		private void Update()
		{
			// Time and scale are captured on the first Update, and the shrink runs from the next
			// frame. A zero TimeToShrink destroys the object without dividing.
			if (_startTime < 0)
			{
				_startTime = Time.time;
				_startScale = gameObject.transform.localScale;
			}
			else if (_startTime + TimeToShrink > Time.time)
			{
				gameObject.transform.localScale = Vector3.Lerp(_startScale, Vector3.zero, (Time.time-_startTime) / TimeToShrink);
			}
			else
			{
				enabled = false;
				DestroyImmediate(gameObject);
			}
		}
	}
}
