using Mineria.Network;

/// <summary>
/// A world chat line: Primary is its unique id, Secondary the text.
/// </summary>
public sealed class WorldChatSender : RequestBase<PairRequest, BaseResponse>
{
    public WorldChatSender() : base(706, "chat.world")
    {
    }
}

/// <summary>
/// A guild chat line: Primary is its unique id, Secondary the text.
/// </summary>
public sealed class GuildChatSender : RequestBase<PairRequest, BaseResponse>
{
    public GuildChatSender() : base(707, "chat.guild")
    {
    }
}

/// <summary>
/// Sets the guild marker on the chat author Primary.
/// </summary>
public sealed class yb : RequestBase<PairRequest, BaseResponse>
{
    public yb() : base(708, "guild.marker")
    {
    }
}

/// <summary>
/// Helps the guild member's request Primary (the second kind of help; SimpleRequest is the first).
/// </summary>
public sealed class RequestHelpSender : RequestBase<PairRequest, BaseResponse>
{
    public RequestHelpSender() : base(236, "guild.help")
    {
    }
}
