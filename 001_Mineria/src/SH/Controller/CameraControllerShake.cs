/*
 * Jitters this object around a stored origin after Shake, which snapshots the current position and
 * resets intensity. Each Update offsets it horizontally only, decays intensity, raises
 * OnPositionChanged, then restores the origin.
 */
using System;
using UnityEngine;

namespace SH.Controller
{
	public class CameraControllerShake : MonoBehaviour
	{
		public float ShakeDecay = 0.0025f;
		public float ShakeIntensity = 0.05f;
		private float _ShakeIntensity;
		private Vector3 _OriginPosition;

		public event EventHandler OnPositionChanged;

		public Vector3 OriginPosition { get { return _OriginPosition; } set { _OriginPosition = value; } }

		void Update()
		{
			if (_ShakeIntensity > 0)
			{
				Vector3 offset = UnityEngine.Random.insideUnitSphere * _ShakeIntensity;
				offset.y = 0;
				transform.position = _OriginPosition + offset;

				// Decay is per frame, not per second: defaults 0.05 / 0.0025 give about 20 frames
				// of shake.
				_ShakeIntensity -= ShakeDecay;
				if (_ShakeIntensity <= 0)
				{
					transform.position = _OriginPosition;
				}

				if (this.OnPositionChanged != null)
				{
					this.OnPositionChanged(this, null);
				}
			}
		}

		public void Shake()
		{
			_OriginPosition = transform.position;
			_ShakeIntensity = ShakeIntensity;
		}
	}
}
