using System;
using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Rotate an object to a stop or by a speed.
	///
	/// <para>Usage: This class should be added to gameobject you wish to rotate.</para>
	/// </summary>
	public class RotateToStop : MonoBehaviour
	{
		/// <summary>
		/// The event that is fired whenever the rotation changes.
		/// </summary>
		public event EventHandler OnRotationChanged;


		/// <summary>
		/// Gets fired on rotate stopped.
		/// </summary>
		public event EventHandler OnRotateStopped;


		/// <summary>
		/// The rotation when started.
		/// </summary>
		private Vector3 _startRotation;

		/// <summary>
		/// The stop rotation.	
		/// </summary>
		private Vector3 _stopRotation;

		/// <summary>
		/// The start time for when we started rotating.
		/// </summary>
		private float _startTime;

		/// <summary>
		/// The speed at which we are rotating.
		/// </summary>
		private Vector3 _speed;

		/// <summary>
		/// The duration of rotation.
		/// </summary>
		private float _duration;




		/// <summary>
		/// Rotates the with speed.
		/// </summary>
		/// <param name='speed'>
		/// Speed to rotate with.
		/// </param>
		/// <param name='deceleration'>
		/// Duration to stop.
		/// </param>
		public void StartRotateWithSpeed(Vector3 speed, float deceleration)
		{
			// In speed mode the speed falls linearly to zero over deceleration seconds, so the
			// object stops speed × deceleration / 2 further on. Example: speed (0,90,0) with
			// deceleration 2 stops 90° past the start.
			_speed = speed;
			_duration = deceleration;
			_startTime = Time.time;
			_startRotation = transform.localRotation.eulerAngles.RegulateAngle();
			_stopRotation = Vector3.zero;
			enabled = true;
		}

		/// <summary>
		/// Rotates the with Target.
		/// </summary>
		/// <param name='target'>
		/// Target degree.
		/// </param>
		/// <param name='duration'>
		/// Duration to stop.
		/// </param>
		public void StartRotateWithTarget(Vector3 target, float duration)
		{
			// A zero _speed selects target mode, so StartRotateWithSpeed with zero speed rotates
			// to Vector3.zero.
			_speed = Vector3.zero;
			_duration = duration;
			_startTime = Time.time;
			_startRotation = transform.localRotation.eulerAngles.RegulateAngle();
			_stopRotation = target;
			enabled = true;
		}

		/// <summary>
		/// Stops the rotate.
		/// </summary>
		public void StopRotate()
		{
			// Stops where it is. OnRotateStopped isn't raised.
			enabled = false;
		}

		private void Update()
		{
			if (Time.time < _startTime + _duration)
			{
				if (_speed == Vector3.zero)
				{
					// Euler angles are interpolated per component, without wrapping to the shorter
					// direction.
					transform.localRotation = Quaternion.Euler(_startRotation + (_stopRotation - _startRotation) * (Time.time-_startTime) / _duration);
				}
				else
				{
					Vector3 acce = _speed / _duration;
					float t = Time.time - _startTime;
					transform.localRotation = Quaternion.Euler(_startRotation + _speed * t - acce * t * t / 2);
				}
			}
			else
			{
				if (_speed == Vector3.zero)
				{
					transform.localRotation = Quaternion.Euler(_stopRotation);
				}
				else
				{
					// This is the value the formula above reaches at t = duration.
					transform.localRotation = Quaternion.Euler(_startRotation + _speed * _duration / 2);
				}
				enabled = false;

				if (OnRotateStopped != null)
				{
					OnRotateStopped(this, null);
				}
			}

			// Raised every frame while rotating, including the last frame, where it comes after
			// OnRotateStopped.
			if (OnRotationChanged != null)
			{
				OnRotationChanged(this, null);
			}
		}
	}
}
