#pragma warning disable 1591

/// <span class="code-summary">JSON RPC guild request</span>
public sealed class GuildInfoRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
    /// <summary>
    /// Takes a GuildJoinRequest payload and returns a GuildResponse. GuildMemberDialog2 sends rank
    /// changes through this request.
    /// </summary>
    public GuildInfoRequest() : base(921, StringTable.Get2(1990688278))
    {
    }
}
