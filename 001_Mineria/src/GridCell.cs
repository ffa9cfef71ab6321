using fastJSON;

/// <summary>
/// One level of one troop type as GameCatalog holds it: its training cost (Cost, also called
/// Troop and eyr; Time is per unit), its level-up cost, its stats, what one unit carries and is
/// worth, and how it looks.
/// </summary>
public sealed class GridCell
{
    [SerializedName("A")]
    public int TypeId;

    [SerializedName("B")]
    public int Level;

    [SerializedName("C")]
    public string NameKey;

    [SerializedName("D")]
    public ResourceCost Cost;

    [SerializedName("E")]
    public ResourceCost IncrementCost;

    [SerializedName("F")]
    public UnitStats Stats;

    [SerializedName("G")]
    public ArmyRenderData ViewInfo;

    [SerializedName("H")]
    public TroopArt Data;

    [SerializedName("I")]
    public long Power;

    [SerializedName("J")]
    public long ResourceLoad;

    [SerializedName("K")]
    public long GoldLoad;

    [SerializedName("L")]
    public int SortOrder;

    [SerializedName("M")]
    public int Availability;

    [SerializedName("N")]
    public long PowerUntilMax;

    [SerializedName("O")]
    public string DeploymentSound;

    /// <summary>
    /// Where the type stands in a battle line, how it is drawn there and what it is ordered to do.
    /// </summary>
    [SerializedName("P")]
    public int PositionMin;

    [SerializedName("Q")]
    public float ViewScale = 1f;

    [SerializedName("R")]
    public long Command;

    [SerializedName("S")]
    public int Count;

    [Transient] public string Name { get { return Localization.Get(NameKey); } }
    [Transient] public int Type { get { return TypeId; } }
    [Transient] public ResourceCost Troop { get { return Cost; } }
    [Transient] public ResourceCost eyr { get { return Cost; } }
    [Transient] public long eyy { get { return Power; } }
    [Transient] public TroopArt eyt { get { return Data; } }
    [Transient] public ArmyRenderData RenderData { get { return ViewInfo; } }
    [Transient] public UnitStats VillageCharacterData { get { return Stats; } }
}
