/// <summary>
/// Same request and response types as 906, passed to RequestBase under id 907.
/// </summary>
public sealed class MessageHandler907 : RequestBase<GuildJoinRequest, GuildResponse>
{
    public MessageHandler907() : base(907, StringTable.Get2(1990687753))
    {
    }
}
