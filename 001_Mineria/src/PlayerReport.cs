using System;
using Mineria.Data;
using SH.Model;

/// <summary>
/// The player's armies as the server reports them: the own armies on the move (Armies; Armys and
/// hwe are the same list for their callers), the armies marching on the player, the battle reports and the last
/// market data.
/// </summary>
public sealed class PlayerReport
{
    public ObservableList<Army> Armies = new ObservableList<Army>();

    public ObservableList<Army> InvadingArmies = new ObservableList<Army>();

    public ObservableList<FortressInfo> Reports = new ObservableList<FortressInfo>();

    [fastJSON.Transient]
    private bool _dirty;

    public ObservableList<Army> Armys { get { return Armies; } }
    public ObservableList<Army> hwe { get { return Armies; } }

    public Army[] OwnedArmiesArray
    {
        get { return Armies.ToArray(); }
        set
        {
            Armies.Clear();
            if (value != null)
                Armies.AddRange(value);
        }
    }

    public long OwnedArmyUnitCount
    {
        get
        {
            long count = 0L;
            foreach (Army army in Armies)
                count += army.TotalUnitCount;
            return count;
        }
    }

    /// <summary>
    /// The own army whose target is the cell (x, y) of the continent, or null.
    /// </summary>
    public Army FindArmy(string continentId, long x, long y, bool includeMarching)
    {
        foreach (Army army in Armies)
        {
            if (army.Target != null && army.Target.X == x && army.Target.Y == y && army.Continent != null && army.Continent.Id == continentId && (includeMarching || !army.IsMarching))
                return army;
        }
        return null;
    }

    /// <summary>
    /// The own army camping on the resource cell (x, y) of the continent with that index, or null.
    /// </summary>
    public Army GetResourceReportFrom(int continentIndex, long x, long y, bool campingOnly)
    {
        foreach (Army army in Armies)
        {
            if (army.Target != null && army.Target.X == x && army.Target.Y == y && army.Continent != null && army.Continent.Index == continentIndex && (!campingOnly || army.IsCamping))
                return army;
        }
        return null;
    }

    /// <summary>
    /// Keeps an own army as the server reports it (a march's reply or a later change): the army of
    /// its id takes the new state, a new one joins the list; a dismissed one then leaves it.
    /// </summary>
    public void hwj(Army army)
    {
        Army kept = null;
        foreach (Army a in Armies)
        {
            if (a.ArmyID == army.ArmyID)
                kept = a;
        }
        if (kept == null)
            Armies.Add(army);
        else if (kept != army)
            kept.Assign(army);
        Refresh();
    }

    public void AddReport(FortressInfo report)
    {
        Reports.Add(report);
    }

    /// <summary>
    /// The market's data, which nothing in the game's code reads.
    /// </summary>
    public void AddMarketData(byte[] data)
    {
    }

    public void Invalidate()
    {
        _dirty = true;
    }

    /// <summary>
    /// Drops dismissed armies and those whose march on the player is over.
    /// </summary>
    public void Tick()
    {
        if (_dirty)
        {
            Refresh();
            _dirty = false;
        }
        for (int i = InvadingArmies.Count - 1; i >= 0; i--)
        {
            if (!InvadingArmies[i].IsMarching)
                InvadingArmies.RemoveAt(i);
        }
    }

    public void Refresh()
    {
        for (int i = Armies.Count - 1; i >= 0; i--)
        {
            if (Armies[i].IsDismissed)
                Armies.RemoveAt(i);
        }
    }

    public void hwk()
    {
        Refresh();
    }
}
