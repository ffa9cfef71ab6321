using Mineria.Network;
using fastJSON;

/// <summary>
/// Tells the server of a new help-desk conversation; the reply names the player's ticket.
/// </summary>
public sealed class HelpRequestSender : RequestBase<BaseRequest, HelpRequestSender.Reply>
{
    public HelpRequestSender() : base(139, "help.ticket")
    {
        SetShowErrors(false);
    }

    public sealed class Reply : BaseResponse
    {
        [SerializedName("A")] public Ticket response;
    }

    public sealed class Ticket
    {
        [SerializedName("A")] public string relativeId;
    }
}
