using fastJSON;

/// <summary>
/// A client-config table the server sends in the config reply; the client keeps it on disk and
/// sends back only bpi, its version, so the server can tell whether to send it again.
/// </summary>
public sealed class dq
{
    [SerializedName("A")]
    public string bpi;

    [Transient]
    static dq s_instance = null;

    public static dq Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<dq>(@"V5/dq");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<dq>(s_instance, @"V5/dq");
            }
        }
    }
}
