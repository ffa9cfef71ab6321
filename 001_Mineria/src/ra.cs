using fastJSON;

/// <summary>
/// A client-config table the server sends in the config reply; the client keeps it on disk and
/// sends back only dtn, its version, so the server can tell whether to send it again.
/// </summary>
public sealed class ra
{
    [SerializedName("A")]
    public string dtn;

    [Transient]
    static ra s_instance = null;

    public static ra Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<ra>(@"V5/ra");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<ra>(s_instance, @"V5/ra");
            }
        }
    }
}
