using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Handles "SendMessage()" specifically for when a button has been held down for a while.
	///
	/// <para>Usage: This should be attached to the button that is to be held.</para>
	/// </summary>
	public class PressAndHold : MonoBehaviour
	{
		/// <summary>
		/// The gameobject to send the message to.
		/// </summary>
		public GameObject Target;

		/// <summary>
		/// The time a button must be pressed before the SendMessage call is sent.
		/// </summary>
		public float Threshold;

		/// <summary>
		/// The time between successive SendMsesage calls.
		/// </summary>
		public float Interval;

		/// <summary>
		/// The last press time.
		/// </summary>
		private float _lastPress;

		/// <summary>
		/// The last fire time.
		/// </summary>
		private float _lastFire;




		/// <summary>
		/// Gets the time elapsed beyond the threshold.
		///
		/// <para>Note: This will return 0 if the button has not been held for the threshold.</para>
		/// </summary>
		/// <value>The time elapsed in seconds.</value>
		public float TimeElapsed
		{
			get
			{
				float elapse = 0;
				if (_lastPress > 0 && enabled)
				{
					// Example: Threshold 0.5, pressed at t=2 and read at t=3.2, gives 0.7.
					elapse = Mathf.Max(0, Time.time-_lastPress-Threshold);
				}
				return elapse;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is holding.
		/// </summary>
		/// <value><c>true</c> if this instance is holding; otherwise, <c>false</c>.</value>
		public bool IsHolding
		{
			get
			{
				return _lastPress > 0 && Time.time-_lastPress > Threshold && enabled;
			}
		}

		/// <summary>
		///	Resets the timers.
		/// </summary>
		public void Reset()
		{
			// -1 marks a button that is not pressed and has not fired.
			_lastPress = -1;
			_lastFire = -1;
		}








		private void Start()
		{
	        var listener = gameObject.GetEventListener();
            // Each press or release restarts the timing, and a release stops the firing.
            listener.onPress += (GameObject go, bool isPressed) => { 
		        // Start the time on press
		        _lastPress = isPressed ? Time.time : -1;
		        _lastFire = -1;
            };
		}

		private void Update()
		{
			if (IsHolding)
			{
				// Send the message each interval during the hold.
				if (_lastFire < 0 || Time.time - _lastFire > Interval)
				{
					// The first message is sent as soon as the threshold passes, then one every
					// Interval. An Interval of zero sends one per frame. Target needs a FireAction
					// receiver, or Unity logs an error.
					Target.SendMessage("FireAction");
					_lastFire = Time.time;
				}
			}
		}
	}
}
