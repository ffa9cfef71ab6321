/// <summary>
/// Request binding ClaimRewardPayload to ClaimRewardResponse, passing 112 to RequestBase and
/// switching error display off.
/// </summary>
public sealed class ProductTable : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
	public ProductTable() : base(112, StringTable.Get2(1990682936))
	{
		this.SetShowErrors(false);
	}
}
