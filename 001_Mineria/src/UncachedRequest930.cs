/// <summary>
/// Pairs GuildJoinRequest with GuildResponse under code 930, with error display switched off.
/// </summary>
public sealed class UncachedRequest930 : RequestBase<GuildJoinRequest, GuildResponse> {
    public UncachedRequest930()
        : base( 930, StringTable.Get2( 1990680926 ) ) {
        SetShowErrors( false );
    }
}
