using fastJSON;

/// <summary>
/// A client-config table the server sends in the config reply; the client keeps it on disk and
/// sends back only foi, its version, so the server can tell whether to send it again.
/// </summary>
public sealed class aay
{
    [SerializedName("A")]
    public string foi;

    [Transient]
    static aay s_instance = null;

    public static aay Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<aay>(@"V5/aay");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<aay>(s_instance, @"V5/aay");
            }
        }
    }
}
