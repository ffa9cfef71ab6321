using Mineria.Network;

/// <summary>
/// Asks for the player's saved city layouts.
/// </summary>
public sealed class VillageListRequest : BaseRequest
{
}

/// <summary>
/// Sends the layout-list request of the layout editor.
/// </summary>
public sealed class RequestBuilder : RequestBase<VillageListRequest, CellDataResponse>
{
    public RequestBuilder() : base(106, "layout.list")
    {
    }
}
