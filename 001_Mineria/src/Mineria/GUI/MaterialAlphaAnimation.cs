using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// Animate the alpha property of a references material.
	/// </summary>
	public class MaterialAlphaAnimation : MonoBehaviour
	{
		/// <summary>
		/// The material to animate.
		/// </summary>
		public Material Target;

		/// <summary>
		/// The initial value for the alpha.
		/// <para>Note: If this is a repeating animating (restarted using "StartAnimation()"), the alpha starts fading from it's CURRENT value rather than this value.</para>
		/// </summary>
		public float StartAlpha;

		/// <summary>
		/// The middle value (of the 3) for the alpha.
		/// </summary>
		public float MiddleAlpha;

		/// <summary>
		/// The end value (of the 3) for the alpha.
		/// </summary>
		public float EndAlpha;

		/// <summary>
		/// The length of time it takes for the alpha to reach the middle value.
		/// </summary>
		public float EntrancePeriod;

		/// <summary>
		/// The length of time to hold the middle value for the alpha.
		/// </summary>
		public float StaticPeriod;

		/// <summary>
		/// The length of time it takes the alpha to change to the EndAlpha.
		/// </summary>
		public float ExitPeriod;

		/// <summary>
		/// If set, this will be called once the animation has stopped.
		///
		/// <para>This is called when the EndAlpha is set.</para>
		/// </summary>
		public System.Action OnAnimationStop;

		/// <summary>
		/// Used to keep track of the previous alpha value for restarting of the animation.
		/// </summary>
		private float _startAlpha;

		/// <summary>
		/// The time at which the animation was started.
		/// </summary>
		private float _startTime = -1;




		/// <summary>
		/// Start the animation.
		/// </summary>
		public void StartAnimation()
		{
			// _startTime is -1 only when idle. A restart in the middle of an animation therefore
			// fades from the current alpha instead of StartAlpha.
			_startAlpha = _startTime != -1 ? Target.color.a : StartAlpha;
			_startTime = Time.time;
			Update(); // Put the temporary start alpha on the material.
		}

		private void Update()
		{
			if (_startTime > 0)
			{
				// Example: Entrance 1, Static 2 and Exit 1, started at t=10, fade to MiddleAlpha
				// until 11, hold until 13, then fade to EndAlpha until 14. A zero period skips its
				// phase, so its division never runs.
				if (_startTime + EntrancePeriod + StaticPeriod + ExitPeriod > Time.time)
				{ // We are still fading.

					Color c = Target.color;
					if (_startTime + EntrancePeriod > Time.time)
					{ // The entrance period.
						c.a = Mathf.Lerp(_startAlpha, MiddleAlpha, (Time.time-_startTime) / EntrancePeriod);
					}
					else if (_startTime + EntrancePeriod + StaticPeriod > Time.time)
					{ // The static period.
						c.a = MiddleAlpha;
					}
					else
					{ // The exit period.
						c.a = Mathf.Lerp(MiddleAlpha, EndAlpha, (Time.time-_startTime-EntrancePeriod-StaticPeriod) / ExitPeriod);
					}
					Target.color = c;
				}
				else
				{
					// We are done!
					_startTime = -1;
					Color c = Target.color;
					c.a = EndAlpha;
					Target.color = c;

					// _startTime is already reset here. The callback may restart the animation,
					// which then begins from StartAlpha.
					if (OnAnimationStop != null)
					{
						OnAnimationStop();
					}
				}
			}
		}
	}
}
