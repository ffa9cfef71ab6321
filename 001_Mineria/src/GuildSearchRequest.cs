/*
 * Request body holding an offset, a keyword and a count, serialized under the short names A, B and
 * C.
 */
using fastJSON;
using Mineria.Network;

public sealed class GuildSearchRequest : BaseRequest
{
    [SerializedName("A")]
    public int offset;

    [SerializedName("B")]
    public string keyword;

    [SerializedName("C")]
    public int count;

    public string GetKeyword()
    {
        return keyword;
    }

    public void SetKeyword(string value)
    {
        keyword = value;
    }
}
