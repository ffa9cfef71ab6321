using fastJSON;

/// <summary>
/// One level of one building kind, as BuildingDatabase holds it: the kind's stats and art, what
/// the level costs, and what it gives (production, storage, capacity, space for other
/// buildings). Amount and Capacity mean per-category things: hourly output of a resource
/// building, training slots and unit capacity of a barracks, queue length and capacity of a
/// hospital; their other names below say so for their callers.
/// </summary>
public sealed class RecordRange
{
    [SerializedName("A")]
    public long Id;

    [SerializedName("B")]
    public long Level;

    [SerializedName("C")]
    public string NameKey;

    [SerializedName("D")]
    public string DescriptionKey;

    [SerializedName("E")]
    public int Kind;

    [SerializedName("F")]
    public int Category;

    [SerializedName("G")]
    public ConstructionCategory Type;

    [SerializedName("H")]
    public int SpaceType;

    [SerializedName("I")]
    public UnitStats Building;

    [SerializedName("J")]
    public ResourceCost Cost;

    [SerializedName("K")]
    public BuildingArt Art;

    [SerializedName("L")]
    public long Amount;

    [SerializedName("M")]
    public long Capacity;

    [SerializedName("N")]
    public long Storage;

    [SerializedName("O")]
    public long Production;

    [SerializedName("P")]
    public long FactionCapacity;

    [SerializedName("Q")]
    public int LevelCap;

    [SerializedName("R")]
    public float ViewScale = 1f;

    [SerializedName("S")]
    public bool IsDefense;

    /// <summary>
    /// [key, capacity] pairs: how many buildings of a kind (or of a space type's key 1, 11, 30)
    /// this level allows.
    /// </summary>
    [SerializedName("T")]
    public long[][] CapacityTable;

    [SerializedName("U")]
    public Ingredient[] Ingredients;

    /// <summary>
    /// The power a defence of this level is worth.
    /// </summary>
    [SerializedName("V")]
    public long fbb;

    /// <summary>
    /// How the building looks and acts in a battle, and which actions its dialog offers (0 none,
    /// 6 not the action button's).
    /// </summary>
    [SerializedName("W")]
    public ArmyRenderData RenderData;

    [SerializedName("X")]
    public long Command;

    [SerializedName("Y")]
    public int Status;

    [Transient] public string Name { get { return Localization.Get(NameKey); } }
    [Transient] public string Description { get { return Localization.Get(DescriptionKey); } }
    [Transient] public long BuildingKind { get { return Id; } }
    [Transient] public int fan { get { return (int)Id; } }
    [Transient] public int fav { get { return Kind; } }
    [Transient] public UnitStats Template { get { return Building; } }
    [Transient] public UnitStats Stats { get { return Building; } }
    [Transient] public UnitStats fax { get { return Building; } }
    [Transient] public UnitStats Character { get { return Building; } }
    [Transient] public ResourceCost fat { get { return Cost; } }
    [Transient] public BuildingArt fau { get { return Art; } }
    [Transient] public long fap { get { return Storage; } }
    [Transient] public long Rate { get { return Amount; } }
    [Transient] public int TrainingSlots { get { return (int)Amount; } }
    [Transient] public int TroopHealingQueueMax { get { return (int)Amount; } }
    [Transient] public long TrainingCapacity { get { return Capacity; } }
    [Transient] public long TroopCapacityMax { get { return Capacity; } }
    [Transient] public long SecondaryValue { get { return Production; } }

    /// <summary>
    /// The capacity this level gives under the key, 0 when the table has none.
    /// </summary>
    public int GetCapacity(long key)
    {
        if (CapacityTable != null)
        {
            foreach (long[] entry in CapacityTable)
            {
                if (entry[0] == key)
                    return (int)entry[1];
            }
        }
        return 0;
    }

    public int LocationLimitForBuilding(long key)
    {
        return GetCapacity(key);
    }

    /// <summary>
    /// Sets the footprint of a building centred on (x, y), grown by border cells on each side, to
    /// value. City coordinates are centred on zero, so half the grid is added; cells off the grid
    /// are skipped.
    /// </summary>
    public void PlaceOn(BitGrid grid, int x, int y, bool value, int border)
    {
        int width = Building.SpriteWidth;
        int left = x - width / 2 - border + grid.Columns / 2;
        int top = y - width / 2 - border + grid.Rows / 2;
        for (int i = left; i < left + width + 2 * border; i++)
        {
            for (int j = top; j < top + width + 2 * border; j++)
            {
                if (0 <= i && i < grid.Columns && 0 <= j && j < grid.Rows)
                    grid[i, j] = value;
            }
        }
    }
}
