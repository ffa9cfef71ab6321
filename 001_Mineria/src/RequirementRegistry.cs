using fastJSON;

/// <summary>
/// Every technology's level records, Technologies[id][level - 1], and the id groups of the
/// disaster researches (ewx, ewy), kept on disk between runs; ewv is the table's version, sent
/// back in the config request.
/// </summary>
public sealed class RequirementRegistry
{
    [SerializedName("A")]
    public string ewv;

    [SerializedName("B")]
    public RequirementSpec[][] Technologies;

    [SerializedName("C")]
    public int[][] ewx;

    [SerializedName("D")]
    public int[][] ewy;

    [Transient]
    static RequirementRegistry s_instance = null;

    public static RequirementRegistry Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<RequirementRegistry>(@"V5/RequirementRegistry");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<RequirementRegistry>(s_instance, @"V5/RequirementRegistry");
            }
        }
    }

    /// <summary>
    /// The number of levels of the technology; 0 for an unknown one.
    /// </summary>
    public int GetMaxLevel(int id)
    {
        return Technologies != null && 0 <= id && id < Technologies.Length && Technologies[id] != null ? Technologies[id].Length : 0;
    }

    /// <summary>
    /// The technology's record at the level, or null outside 1 to its last level.
    /// </summary>
    public RequirementSpec exa(int id, int level)
    {
        return 1 <= level && level <= GetMaxLevel(id) ? Technologies[id][level - 1] : null;
    }
}
