/// <summary>
/// Request type with id 131 sending ClaimRewardPayload, expecting ClaimRewardResponse.
/// </summary>
public sealed class ConfigRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public ConfigRequest() : base (131, StringTable.Get2(1990682206)) {
    }
}
