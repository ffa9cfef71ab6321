using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Self destroy when required time passed.
	/// </summary>
	public class SelfDestroy : MonoBehaviour
	{
		/// <summary>
		///	Seconds.
		/// </summary>
		public float TimeToDestroy = 5;
		
		private float _startTime = -1;
		
		private void Update()
		{
			// The timer starts on the first Update, not at creation.
			if (_startTime < 0)
			{
				_startTime = Time.time;
			}
			else if (_startTime + TimeToDestroy < Time.time)
			{
				enabled = false;
				DestroyImmediate(gameObject);
			}
		}
	}
}
