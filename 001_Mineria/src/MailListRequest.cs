/// <summary>
/// Request type sending GuildJoinRequest and expecting a GuildResponse.
/// </summary>
public sealed class MailListRequest : RequestBase<GuildJoinRequest, GuildResponse> {
    public MailListRequest() : base(916, (StringTable.Get2(1990680954))) {
    }
}
