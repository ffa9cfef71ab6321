/*
 * Exposes a building's work state as a clock source. While the building is working, the remaining
 * value is its gem cost at the given time; otherwise it is 0. ConsumeActiveTime clears the troop
 * queue for the current player only while the building is working.
 */
using System;

public sealed class WorkClockAdapter: ClockSourceBase {
	private Building _Task;

	public WorkClockAdapter( Building task ) {
		_Task = task;
	}


	#region ClockSourceBase 成员

	public override long GetRemaining(DateTime now) {
		long rest = 0;
		if( _Task.IsWorking ) {
			rest = _Task.GetTrainingGemCost( now );
		}
		return rest;
	}

	public void ConsumeActiveTime(DateTime now) {
		if( _Task.IsWorking ) {
			_Task.ClearTroopQueue( Player.Current, now );
		}
	}

	#endregion
}
