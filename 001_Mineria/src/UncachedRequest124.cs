/// <summary>
/// Pairs ClaimRewardPayload with ClaimRewardResponse under code 124, using default error display.
/// </summary>
public sealed class UncachedRequest124 : RequestBase<ClaimRewardPayload, ClaimRewardResponse> {
    public UncachedRequest124()
        : base( 124, StringTable.Get2( 1990682974 ) ) {
    }
}
