/*
 * Clock source for the player's technology in research. Remaining time is 0 when nothing is being
 * researched. ApplyRemainingTime asks the bound building to finish that technology instantly and
 * does nothing when none is active.
 */
using System;

public sealed class ResearchTimeBinding : ClockSourceBase
{
    private Building _building;

    public ResearchTimeBinding(Building building)
    {
        _building = building;
    }

    public override long GetRemaining(DateTime now)
    {
        long remaining = 0L;
        Technology technology = Player.Current.TechnologyInResearch;
        if (technology != null)
        {
            remaining = technology.GetRemainingTime(now);
        }
        return remaining;
    }

    public void ApplyRemainingTime(DateTime now)
    {
        Technology technology = Player.Current.TechnologyInResearch;
        if (technology != null)
        {
            _building.BuyTechnologyInstantly(Player.Current, technology.Id, now);
        }
    }
}
