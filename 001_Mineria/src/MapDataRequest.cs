/// <summary>
/// Request type sending ClaimRewardPayload, expecting a ClaimRewardResponse.
/// </summary>
public sealed class MapDataRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse> {
    public MapDataRequest() : base(141, (StringTable.Get2(1990683127))) {}
}
