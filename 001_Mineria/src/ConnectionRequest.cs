/// <summary>
/// Request type on RequestBase that calls SetShowErrors(false) when constructed.
/// </summary>
public sealed class ConnectionRequest : RequestBase<ServerRequestInput, ItemListResponse>
{
    public ConnectionRequest() : base(1100, "HST8W")
    {
        base.SetShowErrors(false);
    }
}
