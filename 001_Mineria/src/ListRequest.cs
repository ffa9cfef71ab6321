/// <summary>
/// Pairs a claim reward payload with a claim reward response type, passing fixed base arguments.
/// </summary>
public sealed class ListRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
	public ListRequest() : base(132, StringTable.Get2(1990682113)) {}
}
