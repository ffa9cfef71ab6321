public sealed class GuildCreateRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public GuildCreateRequest() : base(903, "guild.create")
    {
    }
}

public sealed class GuildNameSearchRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public GuildNameSearchRequest() : base(904, "guild.search")
    {
    }
}

/// <summary>
/// Invites a lord (UserId) into the guild.
/// </summary>
public sealed class InviteRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public InviteRequest() : base(908, "guild.invite")
    {
    }
}

/// <summary>
/// Demotes a member (TargetPlayerID).
/// </summary>
public sealed class RequestSender : RequestBase<GuildJoinRequest, GuildResponse>
{
    public RequestSender() : base(910, "guild.demote")
    {
    }
}

/// <summary>
/// Asks to join the guild gms.
/// </summary>
public sealed class RequestSender3 : RequestBase<GuildJoinRequest, GuildResponse>
{
    public RequestSender3() : base(911, "guild.apply")
    {
    }
}

/// <summary>
/// Promotes a member (PlayerId).
/// </summary>
public sealed class GuildInviteRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public GuildInviteRequest() : base(913, "guild.promote")
    {
    }
}

/// <summary>
/// Removes the member gmr from the guild gms.
/// </summary>
public sealed class GuildKickSender : RequestBase<GuildJoinRequest, GuildResponse>
{
    public GuildKickSender() : base(914, "guild.kick")
    {
    }
}

public sealed class JoinTypeRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    public JoinTypeRequest() : base(917, "guild.jointype")
    {
    }
}
