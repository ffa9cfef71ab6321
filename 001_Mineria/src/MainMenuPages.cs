using GameHost.GUI.Dialog;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Base of the main menu's plain hosted pages: always removable, disposed once replaced.
/// </summary>
public abstract class MenuPageDialog : UIDialog, IHostedDialog
{
    public UIDialog Dialog { get { return this; } }

    public IHostedDialogBackAction BackAction { get { return null; } }

    public bool OnBack(IHostingDialog host) { return true; }

    public void OnRemoved(IHostingDialog host, IHostedDialog next) { Dispose(); }

    protected static T Host<T>(IHostingDialog host, string prefab) where T : MenuPageDialog, new()
    {
        T dialog = CreateDialog<T>(host, prefab);
        host.HostDialog(dialog);
        return dialog;
    }
}

/// <summary>
/// The lords who joined through the player's code; a tap opens the lord's menu.
/// </summary>
public sealed class FriendsDialog : MenuPageDialog
{
    private ReferralPanel _panel;

    protected override void _InitializeDialog()
    {
        _host.Title = Localization.Get("FriendsTitle");
        _panel = new ReferralPanel(DialogObject);
        _panel.SubscribeSelection(OnFriendSelected);
    }

    protected override void _DestroyDialog()
    {
        ReferenceUtil.DestroyAndClear(ref _panel);
        base._DestroyDialog();
    }

    private void OnFriendSelected(LordListItem item)
    {
        Vector3 anchor = UICamera.current.camera.WorldToScreenPoint(item.UIObject.transform.position) / StorageHelper.GetUiScale();
        PlayerActionDialog.Show(new Rect(anchor.x - item.Item.width / 2, anchor.y - item.Item.height / 2, item.Item.width, item.Item.height), item.Data as Player, this);
    }

    public static FriendsDialog ShowOnDialogHost(IHostingDialog host) { return Host<FriendsDialog>(host, "FriendsDialog"); }
}

/// <summary>
/// The inbox: the mails received, one row each; a tap opens the mail.
/// </summary>
public sealed class MsgDialog : MenuPageDialog
{
    protected override void _InitializeDialog()
    {
        _host.Title = Localization.Get("InboxTitle");
        VirtualizedListView list = DialogObject.GetChild<VirtualizedListView>("List");
        list.Factory = new MailRowFactory();
        list.Data = MailboxState.GetInstance().inboxMails;
    }

    public static MsgDialog ShowMsgDialog(IHostingDialog host) { return Host<MsgDialog>(host, "MsgDialog"); }

    private sealed class MailRowFactory : IVirtualizedItemFactory
    {
        public IVirtualizedListItem Create(GameObject gameObject) { return new MailRow(gameObject); }
    }

    private sealed class MailRow : UIControl, IVirtualizedListItem
    {
        private MailItem _mail;

        public MailRow(GameObject gameObject) : base(gameObject)
        {
            Item = gameObject.GetComponent<UIWidget>();
            UIEventListener.Get(gameObject).onClick = (GameObject go) => { if (_mail != null) MailReplyDialog.Show(_mail); };
        }

        public UIWidget Item { get; private set; }

        public object Data
        {
            get { return _mail; }
            set
            {
                _mail = value as MailItem;
                if (_mail != null)
                {
                    UIObject.GetChild<UILabel>("Sender").text = _mail.Sender != null ? _mail.Sender.Name : string.Empty;
                    UIObject.GetChild<UILabel>("Subject").text = _mail.Subject;
                    UIObject.Grayscale(_mail.IsRead);
                }
            }
        }

        public int Index { get; set; }

        public int Total { get; set; }
    }
}

/// <summary>
/// The game's tips page, shown in a web view.
/// </summary>
public static class TipsDialog
{
    public static WebDialog ShowOnDialogHost(IHostingDialog host)
    {
        return WebDialog.Show(host, Localization.Get("TipsUrl"));
    }
}
