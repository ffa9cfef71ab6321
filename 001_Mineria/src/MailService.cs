using Mineria.GUI;
using SH.Model;

/// <summary>
/// Opens a player's public profile, or a new mail to them.
/// </summary>
public static class MailService
{
    public static LordInfoDialog2 Show(IHostingDialog host, Player player)
    {
        return Show(host, LordInfo.FromUser(player));
    }

    public static LordInfoDialog2 Show(IHostingDialog host, LordInfo lord)
    {
        return LordInfoDialog2.Show(host, lord);
    }

    public static MailReplyDialog fth(IHostingDialog host, Player player)
    {
        return fth(host, LordInfo.FromUser(player));
    }

    /// <summary>
    /// The mail opens as a reply to the lord, so it goes to them. It has no subject or text of its
    /// own.
    /// </summary>
    public static MailReplyDialog fth(IHostingDialog host, LordInfo lord)
    {
        MailItem mail = new MailItem();
        mail.Sender = lord;
        mail.Subject = mail.Body = string.Empty;
        return MailReplyDialog.Show(mail);
    }
}
