/// <summary>
/// A token made when a request is sent, handed with the request to the code that handles its
/// reply.
/// </summary>
public sealed class DataCache
{
    private DataCache()
    {
    }

    public static DataCache Create()
    {
        return new DataCache();
    }

    public static DataCache Capture()
    {
        return Create();
    }

    public static DataCache GetInstance()
    {
        return Create();
    }

    public static DataCache bmp()
    {
        return Create();
    }
}
