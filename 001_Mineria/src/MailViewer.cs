/// <summary>
/// Shows a mail's subject and body; opening it marks it read. Besides OK, its buttons delete the
/// mail and star it (or take its star).
/// </summary>
public static class MailViewer
{
    public static ConfirmDialog Show(MailItem mail)
    {
        mail.IsRead = true;
        string[] captions = new string[] { Localization.Get("id_ok"), Localization.Get("id_delete"), Localization.Get(mail.IsStarred ? "id_unstar" : "id_star") };
        return ConfirmDialog.fzp(DialogRoot.kiu(), mail.Subject, mail.Body, StyledButton.CreateOptions(captions, StyledButton.ButtonStyle.Normal), Mineria.GUI.UIDialog.BackgroundMode.Blocked).fzp(delegate(int index)
        {
            if (index == 1)
            {
                Player.Current.Mail.DeleteMail(mail);
            }
            else if (index == 2)
            {
                mail.IsStarred = !mail.IsStarred;
            }
        });
    }
}
