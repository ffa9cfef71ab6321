/*
 * A RequestBase subclass that sends PairRequest and expects BaseResponse.
 */
using Mineria.Network;
using Mineria.Data;

public sealed class SimpleRequest : RequestBase<PairRequest, BaseResponse>
{
    public SimpleRequest()
        : base( 228, StringTable.Get2( 1990687903 ) )
    {
    }
}
