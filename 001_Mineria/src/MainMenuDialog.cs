using System.ComponentModel;
using Mineria;
using Mineria.GUI;
using GameHost.GUI.Dialog;
using UnityEngine;

public sealed class MainMenuDialog : UIDialog, IHostedDialog
{
    private EffectIconView _msgReadCountDisplay;
    private EffectIconView _reportReadCountDisplay;
    private EffectIconView _guildMsgCountDisplay;
    private EffectIconView _feedReadCountDisplay;
    private EffectIconView _blogReadCountDisplay;
    private EffectIconView _requestReadCountDisplay;
    private EffectIconView _referralReadCountDisplay;

    private static SimpleGoBackAction.CreateHostedDialogHandler _backActionCreator;

    public bool OnBack(IHostingDialog host)
    {
        return true;
    }

    /// <summary>
    /// The menu disposes itself when it leaves the host, so going back relies on BackAction
    /// building a new instance.
    /// </summary>
    public void OnRemoved(IHostingDialog host, IHostedDialog next)
    {
        Dispose();
    }

    public UIDialog Dialog
    {
        get { return this; }
    }

    public IHostedDialogBackAction BackAction
    {
        get
        {
            if (_backActionCreator == null)
            {
                _backActionCreator = _CreateMainDialog;
            }
            return new SimpleGoBackAction(_backActionCreator, GetType());
        }
    }

    protected override void _InitializeDialog()
    {
        UIGrid grid = DialogObject.FindChildComponentByName<UIGrid>(StringTable.Get2(1990715210));
        Vector2 uiSize = StorageHelper.GetUiSize();
        // Columns fit the UI width minus an 80-unit margin. For example, width 1280 and cellWidth
        // 200 give floor(1200/200) = 6. The grid's top sits 200 units below the screen's top half;
        // a height of 720 gives y = 160.
        grid.maxPerLine = Mathf.FloorToInt((uiSize.x - 80f) / grid.cellWidth);
        grid.transform.localPosition = new Vector3(0f, uiSize.y / 2f - 200f, 0f);
        // Needed after changing maxPerLine and position, or the children keep their old layout.
        grid.Reposition();

        _host.Title = Localization.Get(StringTable.Get2(1990665272));
        GetEventListner(StringTable.Get2(1990666186)).onClick = _ShowReferral;
        GetEventListner(StringTable.Get2(1990666204)).onClick = _ShowHelp;
        GetEventListner(StringTable.Get2(1990666218)).onClick = _ShowPlayerInfo;
        GetEventListner(StringTable.Get2(1990666235)).onClick = _ShowOptions;
        GetEventListner(StringTable.Get2(1990666125)).onClick = _ShowBlog;
        GetEventListner(StringTable.Get2(1990666139)).onClick = _ShowReports;
        GetEventListner(StringTable.Get2(1990666155)).onClick = _ShowFriends;
        GetEventListner(StringTable.Get2(1990666169)).onClick = _ShowGuild;
        GetEventListner(StringTable.Get2(1990666059)).onClick = _ShowNewsfeed;
        GetEventListner(StringTable.Get2(1990666076)).onClick = _ShowCity;
        GetEventListner(StringTable.Get2(1990666090)).onClick = _ShowInbox;
        GetEventListner(StringTable.Get2(1990666104)).onClick = _ShowCardSalon;
        GetEventListner(StringTable.Get2(1990665996)).onClick = _ShowGift;
        GetEventListner(StringTable.Get2(1990666009)).onClick = _ShowChat;
        GetEventListner(StringTable.Get2(1990666007)).onClick = _ShowTips;
        // Grayscale is decided once, at init. The button stays clickable, and its handler
        // re-checks the same condition at click time.
        GetChildObject(StringTable.Get2(1990666104)).Grayscale(!Player.Current.MainCity.Amulet(10, 1));

        // Each counter is the same-named child of a button. The names differ from what they sit
        // on: the blog counter is on the help button, the feed counter is on the blog button, and
        // the request counter is on the gift button that opens the inventory.
        _msgReadCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990666090), StringTable.Get2(1990712244)));
        _reportReadCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990666139), StringTable.Get2(1990712244)));
        _guildMsgCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990666169), StringTable.Get2(1990712244)));
        _feedReadCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990666125), StringTable.Get2(1990712244)));
        _blogReadCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990666204), StringTable.Get2(1990712244)));
        _requestReadCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990665996), StringTable.Get2(1990712244)));
        _referralReadCountDisplay = new EffectIconView(DialogObject.GetChild(StringTable.Get2(1990666186), StringTable.Get2(1990712244)));

        // The counter views must exist before the handler runs. The direct call shows the current
        // counts without waiting for the first change event.
        Player.Current.Counts.PropertyChanged += _OnPlayerCountsChanged;
        _OnPlayerCountsChanged();
    }

    protected override void _DestroyDialog()
    {
        // Unsubscribe before destroying the views so a late change event cannot reach destroyed
        // counters. While subscribed, Player.Current holds a reference to this dialog.
        Player.Current.Counts.PropertyChanged -= _OnPlayerCountsChanged;
        ReferenceUtil.DestroyAndClear(ref _msgReadCountDisplay);
        ReferenceUtil.DestroyAndClear(ref _reportReadCountDisplay);
        ReferenceUtil.DestroyAndClear(ref _guildMsgCountDisplay);
        ReferenceUtil.DestroyAndClear(ref _feedReadCountDisplay);
        ReferenceUtil.DestroyAndClear(ref _blogReadCountDisplay);
        ReferenceUtil.DestroyAndClear(ref _requestReadCountDisplay);
        base._DestroyDialog();
    }

    /// <summary>
    /// Any property change refreshes all seven counters; the property name is not checked. The blog
    /// counter shows HelpCount and the request counter shows BagCount.
    /// </summary>
    private void _OnPlayerCountsChanged()
    {
        _msgReadCountDisplay.SetCount(Player.Current.Counts.MailCount);
        _reportReadCountDisplay.SetCount(Player.Current.Counts.ReportCount);
        _guildMsgCountDisplay.SetCount(Player.Current.Counts.GuildCount);
        _feedReadCountDisplay.SetCount(Player.Current.Counts.NewsCount);
        _blogReadCountDisplay.SetCount(Player.Current.Counts.HelpCount);
        _requestReadCountDisplay.SetCount(Player.Current.Counts.BagCount);
        _referralReadCountDisplay.SetCount(Player.Current.Counts.ReferralCount);
    }

    private void _OnPlayerCountsChanged(object sender, PropertyChangedEventArgs e)
    {
        _OnPlayerCountsChanged();
    }

    public static MainMenuDialog CreateRedDialog()
    {
        FullScreenDialog host = FullScreenDialog.ShowRed();
        MainMenuDialog ret = CreateDialog<MainMenuDialog>(host, StringTable.Get2(1990666023));
        host.HostDialog(ret);
        return ret;
    }

    private static IHostedDialog _CreateMainDialog(IHostingDialog host, IHostedDialog argument)
    {
        return CreateDialog<MainMenuDialog>(host, StringTable.Get2(1990666023));
    }

    private void _ShowReferral(UnityEngine.GameObject obj)
    {
        ReferralDialog.Show(this._host);
    }

    private void _ShowHelp(UnityEngine.GameObject obj)
    {
        Telemetry.TrackDialogOpened(this._host);
    }

    private void _ShowPlayerInfo(UnityEngine.GameObject obj)
    {
        DialogResult.Show(this._host, Player.Current);
    }

    private void _ShowOptions(UnityEngine.GameObject obj)
    {
        OptionsDialog.Open(_host);
    }

    private void _ShowBlog(UnityEngine.GameObject obj)
    {
        // With a null or empty URL nothing happens: no title change, no save, no claim request.
        string url = BlogInfo.Current.Url;
        if (!string.IsNullOrEmpty(url))
        {
            _host.Title = Localization.Get(StringTable.Get2(1990665935));
            // The title is changed only while the web dialog is open, and _OnWebDialogClosed
            // restores the menu title.
            WebDialog.Show(_host, url).OnDialogClosed += _OnWebDialogClosed;
            // The latest blog is stored and saved locally before the claim is sent. Every open
            // with a URL sends a claim for LatestBlog.
            Player.Current.Gifts.LastBlogRead = BlogInfo.Current.LatestBlog;
            Player.Current.Save();
            ClaimRewardRequest request = new ClaimRewardRequest();
            ClaimRewardPayload payload = new ClaimRewardPayload();
            payload.BlogId = BlogInfo.Current.LatestBlog;
            request.Send(payload);
        }
    }

    private void _ShowReports(UnityEngine.GameObject obj)
    {
        ReportDialog.ShowReportDialog(this._host);
    }

    private void _ShowFriends(UnityEngine.GameObject obj)
    {
        FriendsDialog.ShowOnDialogHost(_host);
    }

    private void _ShowGuild(UnityEngine.GameObject obj)
    {
        GuildDialog.Show(this._host);
    }

    private void _ShowNewsfeed(UnityEngine.GameObject obj)
    {
        // The menu is closed before the continent view opens. _ReopenMainMenu is passed so that
        // leaving the continent builds a new red menu.
        CloseDialog();
        Continent locale = Player.Current.Continent;
        ContinentDialog.Show(locale, _ReopenMainMenu);
    }

    private void _ShowCity(UnityEngine.GameObject obj)
    {
        // Unlike the newsfeed path, no reopen callback is given here.
        CloseDialog();
        CityView.Show(Player.Current);
    }

    private void _ShowInbox(UnityEngine.GameObject obj)
    {
        MsgDialog.ShowMsgDialog(this._host);
    }

    private void _ShowCardSalon(UnityEngine.GameObject obj)
    {
        if (Player.Current.MainCity.Amulet(10, 1))
        {
            ResearchPickerDialog.ShowIn(_host, Player.Current.MainCity.Amulet(10));
        }
        else
        {
            MessageBox.Show(Localization.Get(StringTable.Get2(1990665937)));
        }
    }

    private void _ShowGift(UnityEngine.GameObject obj)
    {
        InventoryDialog.Show(this._host);
    }

    private void _ShowChat(UnityEngine.GameObject obj)
    {
        ChatDialog.CreateChatDialog(_host);
    }

    private void _ShowTips(UnityEngine.GameObject obj)
    {
        TipsDialog.ShowOnDialogHost(_host);
    }

    private void _OnWebDialogClosed(UIDialog dialog)
    {
        _host.Title = Localization.Get(StringTable.Get2(1990665272));
    }

    /// <summary>
    /// Each reopen creates a new red host and a new menu.
    /// </summary>
    private static void _ReopenMainMenu()
    {
        CreateRedDialog();
    }
}
