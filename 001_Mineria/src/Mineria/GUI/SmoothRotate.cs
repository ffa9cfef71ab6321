/*
 * Eases the local rotation toward the Start-time rotation plus Rotation times RotateRatio. Setting
 * Rotation records the current angles and time, and Update lerps Euler angles over RotatePeriod,
 * then snaps to the target and disables itself.
 */
using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Smooths the rotation
	/// </summary>
	public class SmoothRotate : MonoBehaviour
	{
		private Vector3 _intialRotation;

		public Vector3 RotateRatio = Vector3.up;
		public float RotatePeriod = 0.3f;
		private Vector3 _startRotation;
		private float _startTime;
		private float _rotation;
		public float Rotation
		{
			get
			{
				return _rotation;
			}

			set
			{
				_rotation = value;
				_startRotation = transform.localRotation.eulerAngles;
				_startTime = Time.time;
				Vector3 l = _intialRotation + _rotation * RotateRatio - _startRotation;

				// Adjust angle to avoid boom rotating.
				if (l.x > 180 || l.y > 180 || l.z > 180)
				{
					// Shifting the stored value means the getter returns the shifted value too.
					// From y 350 with an initial 0, setting 10 gives -340, so Rotation becomes 370
					// and the turn is 20 degrees.
					_rotation -= 360;
				}
				if (l.x < -180 || l.y < -180 || l.z < -180)
				{
					_rotation += 360;
				}
				enabled = true;
			}
		}

		private void Start()
		{
			_intialRotation = transform.localRotation.eulerAngles;	
		}

		private void Update()
		{
			if (_startTime + RotatePeriod > Time.time)
			{
				transform.localRotation = Quaternion.Euler(Vector3.Lerp(_startRotation, _intialRotation + _rotation * RotateRatio, (Time.time-_startTime) / RotatePeriod));
			}	
			else
			{
				transform.localRotation = Quaternion.Euler(_intialRotation + _rotation * RotateRatio);
				enabled = false;
			}
		}
	}
}
