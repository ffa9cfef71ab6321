using System;
using fastJSON;
using Mineria.Data;

/// <summary>
/// The player's state of one technology: its level, and while State is 1 the research of the
/// next level, which ends at UpgradeReady. Its records come from RequirementRegistry.
/// </summary>
public sealed class Technology : ObservableEntity
{
    [SerializedName("A")]
    public int Index;

    /// <summary>
    /// Level and State changes are told under their plain names (TechnologyDialog) and under the
    /// string table's (ResearchSlot), as the research time's are.
    /// </summary>
    [SerializedName("B")]
    public int Level
    {
        get { return _level; }
        set { if (_level != value) { _SetProperty("Level", ref _level, value); _NotifyPropertyChanged(StringTable.Get2(1990702876)); } }
    }
    [Transient]
    private int _level;

    [SerializedName("C")]
    public int State
    {
        get { return _state; }
        set { if (_state != value) { _SetProperty("State", ref _state, value); _NotifyPropertyChanged(StringTable.Get2(1990711486)); } }
    }
    [Transient]
    private int _state;

    [SerializedName("D")]
    public DateTime UpgradeReady
    {
        get { return _upgradeReady; }
        set { _SetProperty("UpgradeReady", ref _upgradeReady, value); }
    }
    [Transient]
    private DateTime _upgradeReady;

    [SerializedName("E")]
    public int HelpRequest;

    [SerializedName("F")]
    public long ContributionId;

    [Transient]
    private TimeSpan _researchTime;

    [Transient] public int Id { get { return Index; } }
    [Transient] public int ful { get { return Index; } }
    [Transient] public bool IsResearching { get { return State == 1; } }
    [Transient] public int MaxLevel { get { return RequirementRegistry.Current.GetMaxLevel(Index); } }

    /// <summary>
    /// The record of the current level; level 0 shows the first level's record.
    /// </summary>
    [Transient]
    public RequirementSpec Info
    {
        get { return RequirementRegistry.Current.exa(Index, Math.Max(1, Level)); }
    }

    /// <summary>
    /// The record of the next level, or null at the last level.
    /// </summary>
    [Transient]
    public RequirementSpec NextLevelInfo
    {
        get { return RequirementRegistry.Current.exa(Index, Level + 1); }
    }

    [Transient]
    public bool IsNextLevelLocked
    {
        get { return NextLevelInfo == null || !AreRequirementsMet(Player.Current.Technologies, NextLevelInfo.Requirements); }
    }

    [Transient]
    public bool IsUpgradable
    {
        get { return State == 0 && !IsNextLevelLocked; }
    }

    [Transient]
    public bool IsReadyForUpgrade
    {
        get { return IsUpgradable && HasFreeResearchSlot(Player.Current.Technologies); }
    }

    [Transient]
    public bool IsGuildHelpAvailable
    {
        get { return Player.Current.IsGuildHelpAvailable && IsResearching && HelpRequest <= Level; }
    }

    /// <summary>
    /// The research time left, as of the last UpdateResearchTime.
    /// </summary>
    [Transient]
    public TimeSpan ResearchTime
    {
        get { return _researchTime; }
    }

    /// <summary>
    /// The share of the research done, 0 to 1, as of the last UpdateResearchTime.
    /// </summary>
    [Transient]
    public float ResearchProgress
    {
        get
        {
            RequirementSpec next = NextLevelInfo;
            if (!IsResearching || next == null || next.Cost.Time <= 0L)
                return 0f;
            return (float)Math.Max(0.0, Math.Min(1.0, 1.0 - _researchTime.TotalSeconds / next.Cost.Time));
        }
    }

    public void UpdateResearchTime(DateTime now)
    {
        TimeSpan remaining = UpgradeReady > now ? UpgradeReady - now : TimeSpan.Zero;
        if (remaining != _researchTime)
        {
            _researchTime = remaining;
            _NotifyPropertyChanged("ResearchTime");
            _NotifyPropertyChanged("ResearchProgress");
            _NotifyPropertyChanged(StringTable.Get2(1990716165));
        }
    }

    /// <summary>
    /// Whole seconds until the research ends, 0 when none runs.
    /// </summary>
    public long GetRemaining(DateTime now)
    {
        return IsResearching && UpgradeReady > now ? (long)Math.Ceiling((UpgradeReady - now).TotalSeconds) : 0L;
    }

    public long GetRemainingTime(DateTime now)
    {
        return GetRemaining(now);
    }

    /// <summary>
    /// Gems that research the next level at once: its missing resources and its whole time.
    /// </summary>
    public long GetGemCost(PlayerCity city)
    {
        RequirementSpec next = NextLevelInfo;
        return next == null ? 0L : (long)Math.Ceiling(next.Cost.GetGemCost(city));
    }

    public long GetUpgradeCost(PlayerCity city)
    {
        return GetGemCost(city);
    }

    /// <summary>
    /// Gems that finish the running research now.
    /// </summary>
    public long GetSpeedUpGemCost(DateTime now)
    {
        return ItemDatabase.Current.GetSpeedUpGemCost(GetRemaining(now));
    }

    /// <summary>
    /// One research runs at a time.
    /// </summary>
    public static bool HasFreeResearchSlot(Technology[] technologies)
    {
        if (technologies != null)
        {
            foreach (Technology technology in technologies)
            {
                if (technology != null && technology.IsResearching)
                    return false;
            }
        }
        return true;
    }

    public static bool fur(Technology[] technologies, TechRequirement requirement)
    {
        return technologies != null && 0 <= requirement.gdk && requirement.gdk < technologies.Length && technologies[requirement.gdk] != null && technologies[requirement.gdk].Level >= requirement.gdl;
    }

    public static bool AreRequirementsMet(Technology[] technologies, TechRequirement[] requirements)
    {
        if (requirements != null)
        {
            foreach (TechRequirement requirement in requirements)
            {
                if (!fur(technologies, requirement))
                    return false;
            }
        }
        return true;
    }

    public static bool RequirementsMet(Technology[] technologies, TechRequirement[] requirements)
    {
        return AreRequirementsMet(technologies, requirements);
    }
}
