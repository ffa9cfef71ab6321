/// <summary>
/// Request type that sends GuildJoinRequest and receives GuildResponse.
/// </summary>
public sealed class PlayerDataRequest : RequestBase<GuildJoinRequest, GuildResponse> {
    public PlayerDataRequest() : base(919, (StringTable.Get2(1990688306))) {}
}
