/*
 * A RequestBase subclass that sends BattleRequest and expects SpyResponse, with error display
 * turned off.
 */
using Mineria.Network;
using Mineria.Data;

public sealed class NonStreamingRequest : RequestBase<BattleRequest, SpyResponse>
{
    public NonStreamingRequest()
        : base( 503, StringTable.Get2( 1990683293 ) )
    {
        SetShowErrors( false );
    }
}
