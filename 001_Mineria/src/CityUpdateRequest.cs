/// <summary>
/// Sends request code 701 as "player.init" with error display off, and applies a successful
/// response on the main thread. The handler delegate is created once in a static field, so every
/// instance registers the same one. Each part present in the response is applied on its own: the
/// cell and count update the map view cache, the building is stored in its continent's fgf, the
/// army goes to its continent's UpdateArmy, and the resource replaces that continent's Resource. An
/// army or resource whose continent is null is skipped.
/// </summary>
public sealed class CityUpdateRequest : RequestBase<ChatHistoryRequest, MapCellResponse>
{
    private static RequestBase<ChatHistoryRequest, MapCellResponse>.ResponseHandler _initializeBecauseServerSwitched;

    public CityUpdateRequest() : base(701, "player.init")
    {
        SetShowErrors(false);

        if (_initializeBecauseServerSwitched == null) _initializeBecauseServerSwitched = _ReceivedPlayerUpdates;
        SetMainThreadHandler(_initializeBecauseServerSwitched);
    }

    private static void _ReceivedPlayerUpdates(MapCellResponse response, Message context)
    {
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            if (response.Cell != null)
            {
                MapViewCache.Instance.UpdateCellState(response.Cell, response.Count);
            }

            if (response.Building != null)
            {
                ContinentRegistry.Current.GetContinent(response.Building.ContinentId).fgf = response.Building;
            }

            if (response.Army != null)
            {
                Continent continent = response.Army.Continent;
                if (continent != null)
                {
                    continent.UpdateArmy(response.Army);
                }
            }

            if (response.Resource != null)
            {
                Continent continent = ContinentRegistry.Current.GetContinent(response.Resource.ContinentId);
                if (continent != null)
                {
                    continent.Resource = response.Resource;
                }
            }
        }
    }
}
