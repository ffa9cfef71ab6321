/// <summary>
/// Pairs message id 1002 and a table string with ProfileRequest and ServerResponse1002.
/// </summary>
public sealed class MessageHandler1002 : RequestBase<ProfileRequest, ServerResponse1002>
{
    public MessageHandler1002() : base(1002, StringTable.Get2(1990681969))
    {
    }
}
