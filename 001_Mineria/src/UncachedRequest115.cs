/// <summary>
/// Pairs PlayerRequest with AccountResponse under code 115, with error display switched off.
/// </summary>
public sealed class UncachedRequest115 : RequestBase<PlayerRequest, AccountResponse> {
    public UncachedRequest115()
        : base( 115, StringTable.Get2( 1990680716 ) ) {
        SetShowErrors( false );
    }
}
