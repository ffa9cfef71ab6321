/// <summary>
/// Two integers that fastJSON writes under the keys A and B.
/// </summary>
public sealed class PairPayload
{
    [fastJSON.SerializedName("A")]
    public int First;

    [fastJSON.SerializedName("B")]
    public int Second;
}
