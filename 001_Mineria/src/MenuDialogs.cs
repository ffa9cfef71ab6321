using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The inbox: one tile per mail, newest first as the mailbox keeps them. A tile marks its mail
/// read and opens it.
/// </summary>
public sealed class MsgDialog : GridDialogBase
{
    public override IHostedDialogBackAction BackAction
    {
        get { return new SimpleGoBackAction(CreateBackDialog, GetType()); }
    }

    protected override void BuildControls(GameObject parent, object data)
    {
        Layout = LayoutMode.Vertical;
        ArrangeVertically = true;
        ShowCityStats = false;
        foreach (MailItem mail in Player.Current.Mail.inboxMails)
        {
            MailItem shown = mail;
            ListItemControl item = new ListItemControl(parent);
            item.SetText(shown.Subject);
            item.Badge.SetCount(shown.IsRead ? 0 : 1);
            item.UIObject.GetEventListener().onClick = delegate(GameObject go)
            {
                Player.Current.Mail.MarkAsRead(shown);
                MailReplyDialog.Show(shown);
            };
            Controls.Add(item);
        }
    }

    private IHostedDialog CreateBackDialog(IHostingDialog host, IHostedDialog child)
    {
        return CreateDialog<MsgDialog>(host, StringTable.Get2(1990661337), null);
    }

    public static MsgDialog ShowMsgDialog(IHostingDialog host)
    {
        MsgDialog dialog = CreateDialog<MsgDialog>(host, StringTable.Get2(1990661337), null);
        host.HostDialog(dialog);
        return dialog;
    }
}

/// <summary>
/// The players the user brought in are the friends list, kept by the referral screen.
/// </summary>
public static class FriendsDialog
{
    public static ReferralDialog ShowOnDialogHost(IHostingDialog host)
    {
        return ReferralDialog.Show(host);
    }
}

/// <summary>
/// Tips are served by the help screen.
/// </summary>
public static class TipsDialog
{
    public static void ShowOnDialogHost(IHostingDialog host)
    {
        Telemetry.TrackDialogOpened(host);
    }
}
