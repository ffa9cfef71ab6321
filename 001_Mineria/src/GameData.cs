using fastJSON;

/// <summary>
/// The badge tables (shapes, symbols and colours that BadgeStyle indexes), kept on disk between
/// runs; das is the table's version, sent back in the config request.
/// </summary>
public sealed class GameData
{
    [SerializedName("A")]
    public string das;

    [SerializedName("B")]
    public string[] BadgeShapes;

    [SerializedName("C")]
    public string[] BadgeSymbols;

    [SerializedName("D")]
    public ColorEntry[] BadgeColors;

    [SerializedName("E")]
    public SymbolEntry[] SymbolsArray;

    [Transient] public string[] dat { get { return BadgeShapes; } }
    [Transient] public SymbolEntry[] dau { get { return SymbolsArray; } }
    [Transient] public ColorEntry[] dav { get { return BadgeColors; } }

    [Transient]
    static GameData s_instance = null;

    public static GameData Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<GameData>(@"V5/GameData");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<GameData>(s_instance, @"V5/GameData");
            }
        }
    }
}
