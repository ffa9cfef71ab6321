using fastJSON;

/// <summary>
/// A client-config table the server sends in the config reply; the client keeps it on disk and
/// sends back only egx, its version, so the server can tell whether to send it again.
/// </summary>
public sealed class tp
{
    [SerializedName("A")]
    public string egx;

    [Transient]
    static tp s_instance = null;

    public static tp Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<tp>(@"V5/tp");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<tp>(s_instance, @"V5/tp");
            }
        }
    }
}
