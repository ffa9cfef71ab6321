/// <summary>
/// The server address the current channel last connected to; a new connection tries it first.
/// Null forgets it, as on a player switch.
/// </summary>
public static class SocketConfig
{
    public static string CurrentUri { get; private set; }

    public static void SetCurrentUri(string uri)
    {
        CurrentUri = uri;
    }
}
