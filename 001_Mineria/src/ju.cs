using fastJSON;

/// <summary>
/// The addresses the connection step hands out: cnn is the address of the current client, opened
/// when the server turns this build's version away; Blog is the game blog and its latest post.
/// </summary>
public sealed class ju
{
    [SerializedName("A")]
    public string cnn;

    [SerializedName("B")]
    public BlogInfo Blog;

    public static ju Current;
}
