using fastJSON;

/// <summary>
/// The market state a push carries, as the flat bytes PlayerReport keeps.
/// </summary>
public sealed class MarketInfo
{
    [SerializedName("A")]
    public byte[] FBarrayBytes;
}
