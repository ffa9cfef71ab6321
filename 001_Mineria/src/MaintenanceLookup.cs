using fastJSON;

/// <summary>
/// The maintenance windows the server announces, kept on disk between runs; dng is the table's
/// version, sent back in the config request.
/// </summary>
public sealed class MaintenanceLookup
{
    [SerializedName("A")]
    public string dng;

    [SerializedName("B")]
    public MaintenanceWindow[] Windows;

    [Transient]
    static MaintenanceLookup s_instance = null;

    public static MaintenanceLookup Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<MaintenanceLookup>(@"V5/MaintenanceLookup");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<MaintenanceLookup>(s_instance, @"V5/MaintenanceLookup");
            }
        }
    }

    /// <summary>
    /// The window of the given continent, or null when none is known.
    /// </summary>
    public static MaintenanceWindow Find(string continentId)
    {
        if (Current != null && Current.Windows != null)
        {
            foreach (MaintenanceWindow window in Current.Windows)
            {
                if (window.ContinentId == continentId)
                    return window;
            }
        }
        return null;
    }
}
