/// <summary>
/// The game blog: its address and the id of its latest post, which MainMenuDialog claims a
/// reward for once read.
/// </summary>
public sealed class BlogInfo
{
    [fastJSON.SerializedName("A")]
    public string Url;

    [fastJSON.SerializedName("B")]
    public string LatestBlog;

    public static BlogInfo Current = new BlogInfo();
}
