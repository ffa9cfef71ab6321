using System;

/// <summary>
/// An upgrading or healing building in the build queue; what is left is the gem price of finishing
/// it now.
/// </summary>
public sealed class BuildTimer : ClockSourceBase
{
    private Building _building;

    public BuildTimer(Building building)
    {
        _building = building;
    }

    public override long GetRemaining(DateTime now)
    {
        return _building.GetUpgradeGemCost(now);
    }
}
