using fastJSON;

/// <summary>
/// The client-version reply of the connection step: cnn is the address of the current client,
/// opened when the server turns this build's version away.
/// </summary>
public sealed class ju
{
    [SerializedName("A")]
    public string cnn;

    public static ju Current;
}
