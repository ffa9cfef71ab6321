using Mineria.Network;
using fastJSON;

/// <summary>
/// A stored spy or battle record, as a live spy returns it or as request 503 fetches it by name.
/// </summary>
public sealed class SpyResponse : BaseResponse
{
    [SerializedName("A")] public StoredRecord Record;
}
