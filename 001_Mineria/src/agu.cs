using fastJSON;

/// <summary>
/// A client-config table the server sends in the connection reply; the client keeps it on disk and
/// sends back only goa, its version, so the server can tell whether to send it again.
/// </summary>
public sealed class agu
{
    [SerializedName("A")]
    public string goa;

    [Transient]
    static agu s_instance = null;

    public static agu Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<agu>(@"V5/agu");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<agu>(s_instance, @"V5/agu");
            }
        }
    }
}
