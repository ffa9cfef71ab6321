/// <summary>
/// Request type with id 932 sending GuildJoinRequest, expecting GuildResponse.
/// </summary>
public sealed class FeatureRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public FeatureRequest() : base (932, StringTable.Get2(1990688320)) {
    }
}
