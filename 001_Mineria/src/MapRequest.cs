/*
 * A RequestBase subclass that sends ChannelRequestType and expects ChannelResponseType.
 */
using Mineria.Network;
using Mineria.Data;

public sealed class MapRequest : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public MapRequest()
        : base( 414, StringTable.Get2( 1990681997 ) )
    {
    }
}
