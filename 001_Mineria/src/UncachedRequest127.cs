/// <summary>
/// Pairs ClaimRewardPayload with ClaimRewardResponse under code 127, using default error display.
/// </summary>
public sealed class UncachedRequest127 : RequestBase<ClaimRewardPayload, ClaimRewardResponse> {
    public UncachedRequest127()
        : base( 127, StringTable.Get2( 1990682876 ) ) {
    }
}
