using System;
using UnityEngine;

namespace SH.Controller
{
	/// <summary>
	/// Keeps the camera rig moving after a fling: it starts at the given ground velocity and slows
	/// down evenly to a stop over the given seconds.
	/// </summary>
	public class DriftToStop : MonoBehaviour
	{
		private Vector3 _Velocity;
		private float _Duration;
		private float _Remaining;

		public event EventHandler OnPositionChanged;

		public void StartDrift(Vector3 velocity, float duration)
		{
			_Velocity = velocity;
			_Duration = duration;
			_Remaining = duration;
		}

		public void StopDrift()
		{
			_Remaining = 0f;
		}

		void Update()
		{
			if (_Remaining > 0f)
			{
				float step = Mathf.Min(Time.deltaTime, _Remaining);
				// Mean speed over this step of a velocity falling linearly from full to zero.
				float factor = (_Remaining - step / 2f) / _Duration;
				transform.position += _Velocity * (factor * step);
				_Remaining -= step;
				if (this.OnPositionChanged != null)
				{
					this.OnPositionChanged(this, null);
				}
			}
		}
	}
}
