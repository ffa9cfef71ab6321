/*
 * Four mail requests share one body type and a plain reply type. Each passes its own numeric id
 * and route name to the base constructor.
 */
using Mineria.Network;

public sealed class MailSender : RequestBase<MailRequest, BaseResponse>
{
    public MailSender() : base(800, "mail.send")
    {
    }
}

public sealed class MarkReadRequest : RequestBase<MailRequest, BaseResponse>
{
    public MarkReadRequest() : base(801, "mail.read")
    {
        // Only the read request turns error display off, so its failures show nothing to the
        // player.
        SetShowErrors(false);
    }
}

public sealed class DeleteMailRequest : RequestBase<MailRequest, BaseResponse>
{
    public DeleteMailRequest() : base(802, "mail.delete")
    {
    }
}

public sealed class StarMailRequest : RequestBase<MailRequest, BaseResponse>
{
    public StarMailRequest() : base(803, "mail.star")
    {
    }
}
