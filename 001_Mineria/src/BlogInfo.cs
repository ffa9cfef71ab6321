/// <summary>
/// The game blog: its address and the id of its latest post, which MainMenuDialog claims a
/// reward for once read. The connection step hands it out (ju.Blog); before that it is empty.
/// </summary>
public sealed class BlogInfo
{
    [fastJSON.SerializedName("A")]
    public string Url;

    [fastJSON.SerializedName("B")]
    public string LatestBlog;

    public static BlogInfo Current
    {
        get { return ju.Current != null && ju.Current.Blog != null ? ju.Current.Blog : new BlogInfo(); }
    }
}
