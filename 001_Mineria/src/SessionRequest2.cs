/// <summary>
/// Request with base request and response types; error display disabled.
/// </summary>
public sealed class SessionRequest2 : RequestBase<Mineria.Network.BaseRequest, Mineria.Network.BaseResponse> {
    public SessionRequest2() : base(136, (StringTable.Get2(1990683003))) {
        SetShowErrors(false);
    }
}
