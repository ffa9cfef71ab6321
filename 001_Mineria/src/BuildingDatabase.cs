using fastJSON;

/// <summary>
/// Every building kind's level records, Buildings[kind][level - 1], kept on disk between runs;
/// dvg is the table's version, sent back in the config request.
/// </summary>
public sealed class BuildingDatabase : IRecordQuery
{
    [SerializedName("A")]
    public string dvg;

    [SerializedName("B")]
    public RecordRange[][] Buildings;

    [Transient]
    static BuildingDatabase s_instance = null;

    public static BuildingDatabase Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<BuildingDatabase>(@"V5/BuildingDatabase");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<BuildingDatabase>(s_instance, @"V5/BuildingDatabase");
            }
        }
    }

    /// <summary>
    /// The record of the kind at the level, the level clamped to the kind's levels; null for an
    /// unknown kind.
    /// </summary>
    public RecordRange GetRecord(long id, long level)
    {
        RecordRange record = null;
        if (Buildings != null && 0 <= id && id < Buildings.Length && Buildings[id] != null && Buildings[id].Length > 0)
        {
            level = System.Math.Max(1L, System.Math.Min(level, (long)Buildings[id].Length));
            record = Buildings[id][level - 1];
        }
        return record;
    }

    public RecordRange GetBuilding(long id, long level)
    {
        return GetRecord(id, level);
    }

    /// <summary>
    /// The number of levels of the kind, its highest level; 0 for an unknown kind.
    /// </summary>
    public int GetTier(long id)
    {
        return Buildings != null && 0 <= id && id < Buildings.Length && Buildings[id] != null ? Buildings[id].Length : 0;
    }

    /// <summary>
    /// The lowest city hall (kind 0) level that allows more than count buildings of the record's
    /// kind, or int.MaxValue when no level does.
    /// </summary>
    public int RequiredCityLevel(RecordRange record, int count)
    {
        for (int level = 1; level <= GetTier(0L); level++)
        {
            if (GetRecord(0L, level).GetCapacity(record.BuildingKind) > count)
                return level;
        }
        return int.MaxValue;
    }
}
