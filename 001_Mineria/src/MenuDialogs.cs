using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The inbox: one tile per mail, newest first as the mailbox keeps them, built again as mails
/// come and go. A tile marks its mail read and opens it.
/// </summary>
public sealed class MsgDialog : GridDialogBase
{
    private GameObject _tiles;

    public override IHostedDialogBackAction BackAction
    {
        get { return new SimpleGoBackAction(CreateBackDialog, GetType()); }
    }

    protected override void BuildControls(GameObject parent, object data)
    {
        if (_tiles == null)
        {
            _tiles = parent;
            Player.Current.Mail.inboxMails.CollectionChanged += OnMailboxChanged;
        }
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
                if (!shown.IsRead)
                    item.Badge.SetCount(0);
                Player.Current.Mail.MarkAsRead(shown);
                MailReplyDialog.Show(shown);
            };
            Controls.Add(item);
        }
    }

    private void OnMailboxChanged(object sender, System.EventArgs e)
    {
        foreach (UIControl control in Controls)
            control.Dispose();
        Controls.Clear();
        BuildControls(_tiles, null);
        RequestRelayout();
    }

    protected override void _DestroyDialog()
    {
        Player.Current.Mail.inboxMails.CollectionChanged -= OnMailboxChanged;
        base._DestroyDialog();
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
