using System;

/// <summary>
/// A snapshot taken when a request is sent (the server time then), handed with the request to
/// the code that handles its reply.
/// </summary>
public sealed class DataCache
{
    public readonly DateTime CapturedAt;

    private DataCache(DateTime time)
    {
        CapturedAt = time;
    }

    public static DataCache Create()
    {
        return new DataCache(ServerClock.Now());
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
