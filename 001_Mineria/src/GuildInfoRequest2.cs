/// <summary>
/// Binds code 927 and its endpoint to GuildJoinRequest and GuildResponse.
/// </summary>
public sealed class GuildInfoRequest2 : RequestBase<GuildJoinRequest, GuildResponse> {

    public GuildInfoRequest2() : base(927, "event_wheel_of_fortune_play.php") {
    }
}
