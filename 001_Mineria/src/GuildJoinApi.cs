/// <summary>
/// Request type that pairs GuildJoinRequest with GuildResponse; its base receives 920 and
/// V5/BattleMapVO.
/// </summary>
public sealed class GuildJoinApi : RequestBase<GuildJoinRequest, GuildResponse>
{
    public GuildJoinApi()
        : base(920, @"V5/BattleMapVO")
    {}
}
