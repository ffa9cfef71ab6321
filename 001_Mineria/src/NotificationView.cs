/*
 * Builds the panels, dialog and network glue for the item package, referral and action screens,
 * reading every UI child name through StringTable.Get2. ItemListPanel turns an ItemPackage into a
 * titled, optionally expandable list of sorted InventoryItems, with a countdown and header and
 * footer parts. ReferralPanel requests referral players over the network, orders them by points
 * and keeps its counters current through PropertyChanged events from Player.Current and its Gifts.
 * ActionDialog shows a one-button dialog, OverlayController adds or removes a UI overlay when a
 * message arrives, and the last classes map JSON keys and pair request and response types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

public sealed class ItemListPanel : LabeledControl, ExpandableControl
{
    /// <summary>
    /// The base title depends only on whether package.coy is non-zero. The list is built only when
    /// cpk is set and coy is 1 or 2, so for any other case listView and items stay null, which
    /// UpdateLayout and _DisposeInternal must tolerate.
    /// </summary>
    public ItemListPanel(UnityEngine.GameObject root, ItemPackage package) : base(package.coy != 0 ? StringTable.Get2(1990712704) : StringTable.Get2(1990712801), root)
    {
        this.package = package;
        if (this.package.cpk != null)
        {
            switch (package.coy)
            {
            case 0:
                break;

            case 1:
            case 2:
                this.items = new Mineria.Data.ObservableList<InventoryItem>();
                this.items.AddRange(this.package.cpk.hlv);
                // Sorts once here; the items list gets no other changes in this class.
                this.items.Sort(CompareItems);
                this.listView = UIObject.GetChild<Mineria.GUI.VirtualizedListView>(StringTable.Get2(1990712750), StringTable.Get2(1990699686));
                this.listView.Data = this.items;
                this.listView.Factory = new ItemViewFactory();
                break;
            }
        }
        // The subtitle child is shown and filled from the localized cpi key only when cpi has
        // text, and hidden otherwise, so an empty key never reaches Localization.
        if (!string.IsNullOrEmpty(package.cpi))
        {
            UIObject.GetChild(StringTable.Get2(1990712752)).SetActive(true);
            UIObject.GetChild<UILabel>(StringTable.Get2(1990712752), StringTable.Get2(1990712651)).text =
                    Localization.Get(package.cpi);
        }
        else
        {
            UIObject.GetChild(StringTable.Get2(1990712752)).SetActive(false);
        }
        UIObject.GetComponent<UISprite>().spriteName = this.package.BackgroundSprite;
        UIObject.GetChild<UISprite>(StringTable.Get2(1990712665)).color = this.package.BackgroundColor;

        // The first child sprite takes BackgroundColor as given, including its alpha, while this
        // second one gets the same color with alpha forced to 1, e.g. (1, 0, 0, 0.4) becomes (1,
        // 0, 0, 1).
        UnityEngine.Color opaqueColor = this.package.BackgroundColor;
        opaqueColor.a = 1.0f;
        UIObject.GetChild<UISprite>(StringTable.Get2(1990712681)).color = opaqueColor;
        RefreshTimer();
    }
    public bool CanExpand
    {
        get
        {
            // True for any non-zero coy, including values other than 1 or 2 for which no list was
            // built.
            return this.GetModel() != null && this.GetModel().coy != 0;
        }
    }
    public bool __nc936b2174debf0d3df92e225() { return CanExpand; }
    /// <summary>
    /// Places the list child 490 units below the widget's top half. widget.height is divided as an
    /// int, so a height of 1201 gives 600 - 490 = 110.
    /// </summary>
    public void UpdateLayout()
    {
        if (this.listView != null)
        {
            var widget = UIObject.GetComponent<UIWidget>();
            this.listView.GetChild(StringTable.Get2(1990699686)).transform.localPosition = new UnityEngine.Vector3(0.0f,
                    (widget.height / 2) - 490.0f, 0.0f);
        }
    }
    /// <summary>
    /// The countdown text is set only when this runs, once in the constructor and then whenever a
    /// caller invokes it again.
    /// </summary>
    public void RefreshTimer()
    {
        var timer = UIObject.GetChild(StringTable.Get2(1990712676));
        if (timer != null)
        {
            // The timer shows only while cpm has not passed ServerClock.jxi(); with cpm 5000 and
            // jxi 3800 the label gets FormatDuration(1200), and from the moment cpm is behind the
            // clock the timer is hidden.
            if (this.package.IsTimeLimit && this.package.cpm >= ServerClock.jxi())
            {

                timer.SetActive(true);
                var timerLabel = timer.GetChild<UILabel>(StringTable.Get2(1990702965));
                if (timerLabel != null)
                {
                    timerLabel.text = TimeFormatter.FormatDuration(this.package.cpm - ServerClock.jxi());
                }
            }
            else
            {
                UIObject.GetChild(StringTable.Get2(1990712676)).SetActive(false);
            }
        }
    }
    public ItemPackage GetModel()
    {
        return this.package;
    }
    /// <summary>
    ///     Returns whether the footer is currently active.
    /// </summary>
    public bool IsFooterVisible()
    {
        // activeSelf reports this object's own flag and ignores whether its parents are active.
        return UIObject.GetChild(StringTable.Get2(1990700645)).activeSelf;
    }
    public void SetFooterVisible(bool visible)
    {
        UIObject.GetChild(StringTable.Get2(1990700645)).SetActive(visible);
    }
    /// <summary>
    /// These accessors look the child up by path on each call and cache nothing.
    /// </summary>
    public UILabel FooterLabel()
    {
        return UIObject.GetChild<UILabel>(StringTable.Get2(1990700645), StringTable.Get2(1990712296));
    }
    public UISprite FooterSprite()
    {
        return UIObject.GetChild<UISprite>(StringTable.Get2(1990700645), StringTable.Get2(1990712304));
    }
    public UILabel HeaderLabel()
    {
        return UIObject.GetChild<UILabel>(StringTable.Get2(1990702995), StringTable.Get2(1990711881));
    }
    public UISprite HeaderSprite()
    {
        return UIObject.GetChild<UISprite>(StringTable.Get2(1990702995), StringTable.Get2(1990712689));
    }
    /// <summary>
    /// The list view and item list are destroyed before the base disposal runs.
    /// </summary>
    protected override void _DisposeInternal()
    {
        ReferenceUtil.DestroyAndClear(ref this.listView);
        ReferenceUtil.DestroyAndClear(ref this.items);
        base._DisposeInternal();
    }
    /// <summary>
    /// Orders by Variant ascending, then by TypeId, so (Variant 1, TypeId 9) comes before (Variant
    /// 2, TypeId 3).
    /// </summary>
    private static int CompareItems(InventoryItem left, InventoryItem right) 
    {
        if (left.Variant != right.Variant)
        {
            return left.Variant.CompareTo(right.Variant);
        }
        return left.TypeId.CompareTo(right.TypeId);
    }
    private Mineria.GUI.VirtualizedListView listView;
    private Mineria.Data.ObservableList<InventoryItem> items;
    private ItemPackage package;
    public string TitleKey;
}
internal sealed class ReferralPanel : UIControl
{
    /// <summary>
    /// The frame width is the UI width less 580, e.g. 1920 gives 1340, and its y is half the UI
    /// height less 740, e.g. 1080 gives -200. The loading icon stays visible and the empty label
    /// hidden until the first response arrives.
    /// </summary>
    public ReferralPanel(UnityEngine.GameObject root) : base(StringTable.Get2(1990713983), root)
    {
        var uiSize = StorageHelper.GetUiSize();
        var frame = MineriaExtensions.GetChild<UIWidget>(UIObject, StringTable.Get2(1990699686));
        frame.width = (int) (uiSize.x - 580.0f);
        frame.transform.localPosition = new UnityEngine.Vector3(0.0f, uiSize.y / 2 - 120 - 500 - 120, 0.0f);   
        this.referrers = new Mineria.Data.ObservableList<Player>();
        this.listView = MineriaExtensions.GetChild<Mineria.GUI.VirtualizedListView>(UIObject, StringTable.Get2(1990712750), StringTable.Get2(1990699686));
        this.listView.Factory = new DelegateFactory(this.OnItemSelected);
        this.listView.Data = this.referrers;
        this.hintLabel = MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get2(1990712750), StringTable.Get2(1990706685), StringTable.Get2(1990699542));
        this.loadingIcon = MineriaExtensions.GetChild<UISprite>(this.listView, StringTable.Get2(1990711370));
        this.emptyLabel = MineriaExtensions.GetChild<UILabel>(this.listView, StringTable.Get2(1990705846));
        this.loadingIcon.gameObject.SetActive(true);
        this.emptyLabel.gameObject.SetActive(false);
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get2(1990712750), StringTable.Get2(1990714008), StringTable.Get2(1990711945)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990713886), new object[] { GameConfig.Current.dgi });
        this.hintLabel.text = Localization.Get(StringTable.Get2(1990713905));
        // Both subscriptions are removed in _DisposeInternal; the counters are filled once now and
        // then on each matching change.
        Player.Current.PropertyChanged += this.OnPropertyChanged;
        Player.Current.Gifts.PropertyChanged += this.OnPropertyChanged;
        this.UpdateCounts();
        this.RequestReferrers();
    }
    public void SubscribeSelection(Callback<LordListItem> handler)
    {
        this.selectionEvent.Register(handler);
    }
    public void UnsubscribeSelection(Callback<LordListItem> handler)
    {
        this.selectionEvent.Unregister(handler);
    }
    private void UpdateCounts()
    {
        // Formats the referred-user count together with GameConfig.Current.dgi, and writes the
        // referral points with a format string from the table.
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get2(1990714008), StringTable.Get2(1990714840),
                StringTable.Get2(1990707545)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990714838), new object[] { Player.Current.ReferredUserCount, GameConfig.Current.dgi });
        MineriaExtensions.GetChild<UILabel>(UIObject, StringTable.Get2(1990714008), StringTable.Get2(1990714764),
                StringTable.Get2(1990707545)).text = Player.Current.Gifts.ReferralPoints.ToString(StringTable.Get2(1990700658));
    }
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Events can arrive after disposal while the player objects live on, so the disposed check
        // keeps the handler from touching destroyed widgets.
        if (!IsDisposed)
        {
            var names = new PropertyNameCollection(args);
            if (names.Contains(StringTable.Get2(1990714777)))
            {
                this.RequestReferrers();
            }
            if (names.Contains(StringTable.Get2(1990713349)))
            {
                // Snapshots the shown players, clears the list and feeds the snapshot back through
                // OnReferrersLoaded on a later update, which re-reads gift points and re-sorts
                // without a network request.
                var current = referrers.ToArray();
                this.referrers.Clear();
                UpdateManager.BeginInvoke(() =>
                {
                    this.OnReferrersLoaded(current);
                });
            }
            if (names.Contains(StringTable.Get2(1990718437), StringTable.Get2(1990714797)))
            {
                this.UpdateCounts();
            }
        }
    }
    /// <summary>
    ///     Send a request to fetch the latest referral data.
    /// </summary>
    private void RequestReferrers()
    {
        var request = new MapDataRequest();
        request.Send(new ClaimRewardPayload()).SetMainThreadHandler(OnResponse);
    }
    protected override void _DisposeInternal()
    {
        this.selectionEvent.Dispose();
        Player.Current.PropertyChanged -= this.OnPropertyChanged;
        Player.Current.Gifts.PropertyChanged -= this.OnPropertyChanged;
        ReferenceUtil.DestroyAndClear(ref this.listView);
        base._DisposeInternal();
    }
    /// <summary>
    /// Keeps at most one selected Player by clearing every other selected referrer, then raises the
    /// selection event even when the item's data is not a Player.
    /// </summary>
    private void OnItemSelected(LordListItem item)
    {
        var player = item.Data as Player;
        if (player != null)
        {
            player.IsSelected = true;
            for (var i = 0; i < this.referrers.Count; i++)
            {
                if (this.referrers[i].IsSelected && this.referrers[i] != player)
                {
                    this.referrers[i].IsSelected = false;
                }
            }
        }
        this.selectionEvent.Invoke(item);
    }
    /// <summary>
    ///     Called after user has fetched the latest referral data.
    /// </summary>
    private void OnReferrersLoaded(Player[] players)
    {
        // Repeated loads replace the list rather than append to it, since it is cleared first.
        if (!_isDisposed)
        {
            this.loadingIcon.gameObject.SetActive(false);
            this.referrers.Clear();
            for (var i = 0; i < players.Length; i++)
            {
                // Each player whose Gifts.bre lookup returns a non-empty array takes ide from the
                // first entry's hlu; players with no gifts keep their existing ide.
                var gifts = Player.Current.Gifts.bre(players[i].icd);
                if (gifts != null && gifts.Length > 0)
                {
                    players[i].ide = gifts[0].hlu;
                }
            }
            // Sorts the incoming array in place before it is added to the list.
            System.Array.Sort(players, CompareByPoints);
            this.referrers.AddRange(players);
            if (players.Length == 0)
            {
                this.emptyLabel.gameObject.SetActive(true);
                this.emptyLabel.text = Localization.Get(StringTable.Get2(1990717740));
            }
            else
            {
                this.emptyLabel.gameObject.SetActive(false);
            }
        }
    }
    private void OnResponse(ClaimRewardResponse response, Message message)
    {
        // Failed responses are dropped, so the loading icon stays visible until a successful
        // reply.
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            this.OnReferrersLoaded(response.gqy);
        }
    }
    /// <summary>
    /// Orders by ide descending, so a player with 30 comes before one with 10.
    /// </summary>
    private static int CompareByPoints(Player left, Player right)
    {
        return right.ide.CompareTo(left.ide);
    }
    /// <summary>
    ///     Maintains the list of referral users.
    /// </summary>
    private Mineria.GUI.VirtualizedListView listView;
    /// <summary>
    ///     The "Loading" icon that appears while the list is loading in data.
    /// </summary>
    private UISprite loadingIcon;
    /// <summary>
    ///     The "No Users Found" text indicator that appears when the list has no distinct data.
    /// </summary>
    private UILabel emptyLabel;
    private UILabel hintLabel;
    private Mineria.Data.DisposableEvent selectionEvent = new Mineria.Data.DisposableEvent();
    private Mineria.Data.ObservableList<Player> referrers;
}
public sealed class ActionDialog : DialogBase3
{
    /// <summary>
    /// Sets light-dismiss background, no full-screen effect and an expand animation before
    /// building, then adds a single button whose action closes the dialog.
    /// </summary>
    protected void _InitializeDialog(UnityEngine.Rect bounds, Building building)
    {
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _animation = AnimationType.Expand;
        this.building = building;
        var buttons = DialogBase3.dum(this.DialogObject, new[]
        {
            new DialogBase3.DialogButton
            {
                dut = StringTable.Get2(1990658885),
                duv = () =>
                {
                    this.CloseDialog();
                }
            }
        });
        this.dum(Localization.Get(StringTable.Get2(1990658916)));
        var frame = this.dum(bounds, buttons, 16.0f, 12.0f, 20.0f, 6.0f, DialogBase3.ButtonLayout.Horizontal);
        // The DialogHandle is created on a later update, after the frame layout from the call
        // above has been built.
        UpdateManager.BeginInvoke(() =>
        {
            this.handle = new DialogHandle(frame);
        });
    }
    protected override void _DestroyDialog()
    {
        // The handle is closed only if the deferred creation has already run.
        if (this.handle != null)
        {
            this.handle.CloseDialog();
            this.handle = null;
        }
        base._DestroyDialog();
    }
    /// <summary>
    /// Passes bounds and building through to CreateDialog under the dialog root.
    /// </summary>
    public static ActionDialog ShowDialog(UnityEngine.Rect bounds, Building building)
    {
        return CreateDialog<ActionDialog>(DialogRoot.kiu(), StringTable.Get2(1990660116), bounds, building);
    }
    private Building building;
    private DialogHandle handle;
}
public sealed class OverlayController : IMessageHandler
{
    public void HandleResponse(Message message)
    {
        // Defers the overlay work to the update loop through UpdateManager instead of running it
        // in the message callback.
        Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(() =>
        {
            SyncOverlay(message);
        }));
    }
    /// <summary>
    /// Does nothing without a dialog root. An overlay named with a prefix plus message.cvy() is
    /// created at panel depth 4999 when none exists and jvw() is true, and destroyed when one
    /// exists and jvw() is false; the other cases leave things unchanged.
    /// </summary>
    public static void SyncOverlay(Message message)
    {
        if (!DialogRoot.kiu())
            return;

        string overlayName = StringTable.Get2(1990676640) + message.cvy();
        UnityEngine.GameObject overlay = DialogRoot.kiu().GetChild(overlayName);
        if (overlay == null && message.jvw() == true)
        {
            overlay = ReferenceUtil.AddChildComponent(StringTable.Get2(1990676555), DialogRoot.kiu());
            overlay.name = overlayName;
            overlay.GetComponent<UIPanel>().depth = 4999;
        }
        else
        {
            if (overlay != null && message.jvw() == false)
                ReferenceUtil.DestroyAndClear(ref overlay);
        }
    }
    public OverlayController()
    {
    }
    /// <summary>
    /// These members give fixed values: request id -3, the class name as endpoint, and null
    /// request, response and type slots.
    /// </summary>
    public int RequestId
    {
        get { return -3; }
    }
    public string Endpoint
    {
        get { return this.GetType().Name; }
    }
    public object Response
    {
        get { return null; }
        set { }
    }
    public object Request
    {
        get { return null; }
    }
    public System.Type RequestType
    {
        get { return null; }
    }
    public System.Type ResponseType
    {
        get { return null; }
    }
    public bool IsSynchronous
    {
        get { return false; }
    }
}
/// <summary>
/// Each field reads and writes the short JSON key named in its attribute, e.g. Slot11 as "S11".
/// </summary>
public class SlotCounters
{
    [fastJSON.SerializedName("S1")]
    public long Slot1;
    [fastJSON.SerializedName("S2")]
    public long Slot2;
    [fastJSON.SerializedName("S4")]
    public long Slot4;
    [fastJSON.SerializedName("S5")]
    public long Slot5;
    [fastJSON.SerializedName("S6")]
    public long Slot6;
    [fastJSON.SerializedName("S7")]
    public long Slot7;
    [fastJSON.SerializedName("S11")]
    public long Slot11;
    [fastJSON.SerializedName("S12")]
    public long Slot12;
    [fastJSON.SerializedName("S13")]
    public long Slot13;
    [fastJSON.SerializedName("S14")]
    public long Slot14;
    [fastJSON.SerializedName("S15")]
    public long Slot15;
}
/// <summary>
/// Pairs the request and response types with a fixed numeric id and an endpoint string from the
/// table.
/// </summary>
public sealed class PurchaseRequestHandler : RequestBase<GuildJoinRequest, GuildResponse>
{
    public PurchaseRequestHandler() : base(909, StringTable.Get2(1990688424))
    {
    }
}
/// <summary>
/// Same pattern for the referral request that ReferralPanel sends and answers in OnResponse.
/// </summary>
public sealed class ReferralRequestHandler : RequestBase<ClaimRewardPayload, ClaimRewardResponse>
{
    public ReferralRequestHandler() : base(126, StringTable.Get2(1990682274))
    {
    }
}
