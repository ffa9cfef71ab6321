/*
 * Binds a request to command code 410 and a fixed endpoint string.
 */
using Mineria.Network;
using Mineria.Utils;
using fastJSON;
using SH.Model;

public sealed class CityInfoRequest : RequestBase<ChannelRequestType, ChannelResponseType> {
    public CityInfoRequest() : base(410, StringTable.Get2(1990681160)) {}
}
