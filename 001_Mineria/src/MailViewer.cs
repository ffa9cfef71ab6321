/// <summary>
/// Shows a mail's subject and body; opening it marks it read.
/// </summary>
public static class MailViewer
{
    public static ConfirmDialog Show(MailItem mail)
    {
        mail.IsRead = true;
        return ConfirmDialog.Alert(mail.Subject, mail.Body);
    }
}
