using fastJSON;

/// <summary>
/// Map tile kinds by type and level (Tiles[type][level - 1]), kept on disk between runs; hqi is
/// the table's version, sent back in the config request.
/// </summary>
public sealed class TileTable
{
    [SerializedName("A")]
    public string hqi;

    [SerializedName("B")]
    public MapTileInfo[][] Tiles;

    [Transient]
    static TileTable s_instance = null;

    public static TileTable Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<TileTable>(@"V5/TileTable");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<TileTable>(s_instance, @"V5/TileTable");
            }
        }
    }
}
