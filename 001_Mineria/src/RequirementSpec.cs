using fastJSON;

/// <summary>
/// One level of one technology, as RequirementRegistry holds it: what researching it costs (the
/// building it needs, resources, time) and which researches it needs first. gtl and gtm are Cost
/// and Requirements under the names RequirementIconPanel uses.
/// </summary>
public sealed class RequirementSpec
{
    [SerializedName("A")]
    public string NameKey;

    [SerializedName("B")]
    public string prefab;

    [SerializedName("C")]
    public ResourceCost Cost;

    [SerializedName("D")]
    public TechRequirement[] Requirements;

    /// <summary>
    /// The troop type a troop-level technology raises, -1 for other technologies.
    /// </summary>
    [SerializedName("E")]
    public int TargetTroopType = -1;

    [SerializedName("F")]
    public int Level;

    [Transient] public string Name { get { return Localization.Get(NameKey); } }
    [Transient] public ResourceCost gtl { get { return Cost; } }
    [Transient] public TechRequirement[] gtm { get { return Requirements; } }
    [Transient] public bool IsTroopLevelTech { get { return TargetTroopType >= 0; } }

    [Transient]
    public GridCell TargetTroopInfo
    {
        get { return IsTroopLevelTech ? GameCatalog.Current.FindCell(TargetTroopType, Level) : null; }
    }
}
