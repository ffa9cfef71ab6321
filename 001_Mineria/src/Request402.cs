/// <summary>
/// Request type 402, sending a ChannelRequestType and expecting a ChannelResponseType, named by a
/// string-table entry.
/// </summary>
public sealed class Request402 : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public Request402()
        : base(402, StringTable.Get2(1990682082))
    {
    }
}
