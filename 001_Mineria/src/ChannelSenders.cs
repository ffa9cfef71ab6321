/// <summary>
/// Teleports an army (Amount) to the cell MapCellId, X, Y.
/// </summary>
public sealed class ArmyTeleportRequest : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public ArmyTeleportRequest() : base(420, "army.teleport")
    {
    }
}

/// <summary>
/// Moves the city to the cell MapCellId, X, Y.
/// </summary>
public sealed class CityTeleportRequest : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public CityTeleportRequest() : base(422, "city.teleport")
    {
    }
}

/// <summary>
/// Picks the cell at ContinentIndex, X, Y.
/// </summary>
public sealed class ChannelRequest : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public ChannelRequest() : base(424, "cell.choose")
    {
    }
}

/// <summary>
/// The lord of the cell gyj, gyk, gyl.
/// </summary>
public sealed class rq : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public rq() : base(426, "cell.lord")
    {
    }
}

/// <summary>
/// Ends a live spy on the cell ContinentId, X, Y.
/// </summary>
public sealed class SpyReleaseRequest : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public SpyReleaseRequest() : base(428, "spy.release")
    {
        SetShowErrors(false);
    }
}

/// <summary>
/// Sends harvested resources (Amount) from the cell ContinentId, X, Y.
/// </summary>
public sealed class ResourceTransmitter : RequestBase<ChannelRequestType, ChannelResponseType>
{
    public ResourceTransmitter() : base(430, "resource.transmit")
    {
    }
}
