using fastJSON;

/// <summary>
/// A client-config table the server sends in the config reply; the client keeps it on disk and
/// sends back only bpm, its version, so the server can tell whether to send it again.
/// </summary>
public sealed class dr
{
    [SerializedName("A")]
    public string bpm;

    [Transient]
    static dr s_instance = null;

    public static dr Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<dr>(@"V5/dr");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<dr>(s_instance, @"V5/dr");
            }
        }
    }
}
