/// <summary>
/// Request ID 0 channel, set synchronous with error display turned off.
/// </summary>
public sealed class BaseRequestChannel : RequestBase<Mineria.Network.BaseRequest, ChannelResponseBody> {
    public BaseRequestChannel() : base(0, StringTable.Get2(1990683476)) {
        SetShowErrors(false);
        SetSynchronous(true);
    }
}
