using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Move the gameobject towards a position.
	///
	/// <para>Usage: This should be attached to the gamobject you want to move.</para>
	/// </summary>
	public class MoveTowards : MonoBehaviour
	{
		/// <summary>
		/// The source position.
		/// </summary>
		private Vector3 _source;

		/// <summary>
		/// The target position.
		/// </summary>
		private Vector3 _target;

		/// <summary>
		/// The departure time.
		/// </summary>
		private float _departureTime;

		/// <summary>
		/// The arrival time.
		/// </summary>
		private float _arrivalTime;

		/// <summary>
		/// The delegate to call when arrived.
		/// </summary>
		public event System.Action OnArrival;




		/// <summary>
		/// Starts moving to.
		/// </summary>
		/// <param name='localPosition'>
		/// The target position to move towards.
		/// </param>
		/// <param name='duration'>
		/// The time in seconds it should take to get there.
		/// </param>
		public void MoveTo(Vector3 localPosition, float duration)
		{
			// Starts from the current local position, so a new MoveTo during a move continues from
			// wherever the object is.
			_source = transform.localPosition;
			_target = localPosition;
			_arrivalTime = Time.time + duration;
			_departureTime = Time.time;
			enabled = true;
		}

		private void Update()
		{
			// A duration of zero or less jumps to the target on the next Update.
			if (Time.time < _arrivalTime)
			{
				transform.localPosition = Vector3.Lerp(_source, _target, (Time.time-_departureTime) / (_arrivalTime-_departureTime));
			}
			else
			{ // Arrived!
				transform.localPosition = _target;
				enabled = false;

				// The component disables itself first. OnArrival therefore fires once per MoveTo
				// and may start another move.
				if (OnArrival != null)
				{
					OnArrival();
				}
			}
		}
	}
}
