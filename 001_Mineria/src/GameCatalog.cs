using fastJSON;

/// <summary>
/// Every troop type's levels, Troops[type][level], kept on disk between runs; dtr is the table's
/// version, sent back in the config request.
/// </summary>
public sealed class GameCatalog : ICellProvider
{
    [SerializedName("A")]
    public string dtr;

    [SerializedName("B")]
    public GridCell[][] Troops;

    [Transient] public GridCell[][] TroopTypes { get { return Troops; } }

    [Transient]
    static GameCatalog s_instance = null;

    public static GameCatalog Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<GameCatalog>(@"V5/GameCatalog");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<GameCatalog>(s_instance, @"V5/GameCatalog");
            }
        }
    }

    /// <summary>
    /// The type at the level, the level clamped to the type's levels; null for an unknown type.
    /// </summary>
    public GridCell FindCell(int type, int level)
    {
        GridCell cell = null;
        if (Troops != null && 0 <= type && type < Troops.Length && Troops[type] != null && Troops[type].Length > 0)
            cell = Troops[type][System.Math.Max(0, System.Math.Min(level, Troops[type].Length - 1))];
        return cell;
    }

    public GridCell GetCell(int type, int level)
    {
        return FindCell(type, level);
    }

    public GridCell Table_IF_Troop(int type, int level)
    {
        return FindCell(type, level);
    }
}
