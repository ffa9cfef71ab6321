using System;

/// <summary>
/// A running task that holds a queue slot. GetRemaining tells what is left of it at the given time,
/// so the task with the least left can be offered first.
/// </summary>
public abstract class ClockSourceBase
{
    public abstract long GetRemaining(DateTime now);
}
