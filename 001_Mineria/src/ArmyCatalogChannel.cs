/// <summary>
/// Binds ChannelRequestType to ChannelResponseType under request ID 408 and a string-table name.
/// </summary>
public sealed class ArmyCatalogChannel : RequestBase<ChannelRequestType, ChannelResponseType> {
    public ArmyCatalogChannel() : base(408, StringTable.Get2(1990681180)) {
    }
}
