#pragma warning disable 1591

/// <span class="code-summary">JSON RPC gift pass request</span>
public sealed class GiftPassRequest : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    /// <summary>
    /// Pairs a ClaimRewardPayload with a ClaimRewardResponse under base id 142.
    /// </summary>
    public GiftPassRequest() : base(142, StringTable.Get2(1990683117))
    {
    }
}
