using fastJSON;

/// <summary>
/// The unit table (UnitData by id), kept on disk between runs; eyk is the table's version, sent
/// back in the config request.
/// </summary>
public sealed class xf
{
    [SerializedName("A")]
    public string eyk;

    [SerializedName("B")]
    public UnitData[] Units;

    [Transient]
    static xf s_instance = null;

    public static xf Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<xf>(@"V5/xf");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<xf>(s_instance, @"V5/xf");
            }
        }
    }

    /// <summary>
    /// The unit with the given id, or null.
    /// </summary>
    public UnitData eyn(int id)
    {
        if (Units != null)
        {
            foreach (UnitData unit in Units)
            {
                if (unit.Id == id)
                    return unit;
            }
        }
        return null;
    }
}
