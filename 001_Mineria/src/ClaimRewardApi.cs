/// <summary>
/// Request type that pairs ClaimRewardPayload with ClaimRewardResponse; its base receives 140 and
/// V5/BattleStageVO.
/// </summary>
public sealed class ClaimRewardApi : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public ClaimRewardApi()
        : base(140, @"V5/BattleStageVO")
    {}
}
