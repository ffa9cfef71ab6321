using fastJSON;
using Mineria.Network;

public sealed class PairRequest : BaseRequest
{
    /// <summary>
    /// Serialized under the short keys "A" and "B".
    /// </summary>
    [SerializedName("A")] public string Primary = null;
    [SerializedName("B")] public string Secondary = null;
}
