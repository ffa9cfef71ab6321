/// <summary>
/// Pairs ChannelRequestData with BaseResponse under a caller-chosen ID and name.
/// </summary>
public class ResponseChannel : RequestBase<ChannelRequestData, Mineria.Network.BaseResponse> {
    public ResponseChannel(int requestId, string requestName) : base(requestId, requestName) {
    }
}
