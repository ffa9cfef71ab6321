/// <summary>
/// Pairs message id 906 with GuildJoinRequest and GuildResponse through RequestBase.
/// </summary>
public sealed class MessageHandler906 : RequestBase<GuildJoinRequest, GuildResponse>
{
    public MessageHandler906() : base(906, StringTable.Get2(1990688619))
    {
    }
}
