/*
 * Hosted dialog with a two-entry menu grid. Selecting an entry runs its OnActivate delegate, which
 * builds a panel and swaps it in through _changePage, anchored to the bottom anchor object. Entry
 * badges show counts from Player.Current.Counts and are refreshed on its PropertyChanged event
 * until the dialog is destroyed. When the host stacks a child, the dialog is hidden and GoBack
 * shows it again; removal without a child disposes it.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;
using System.Collections.Generic;
using System.ComponentModel;

public sealed class ReferralDialog : UIDialog, IHostedDialog, IHostedDialogBackAction
{
    private GameObject _bottomAnchor;
    private UIControl _currentPage;
    private ItemGrid _grid;

    public bool OnBack(IHostingDialog _parent)
    {
        return true;
    }

    /// <summary>
    /// A non-null child means another dialog was stacked on top, so this one is only hidden and
    /// kept for GoBack.
    /// </summary>
    public void OnRemoved(IHostingDialog _parent, IHostedDialog _child)
    {
        if (_child != null)
        {
            DialogObject.SetActive(false);
        }
        else
        {
            Dispose();
        }
    }

    protected void _InitializeDialog()
    {
        _host.Title = Localization.Get("title_referral_dialog");
        // Starting from null lets the first _changePage destroy nothing.
        _currentPage = null;

        _bottomAnchor = MineriaExtensions.GetChild(DialogObject, "BottomAnchor");

        _grid = new ItemGrid(MineriaExtensions.GetChild(DialogObject, "GridContainer", "MainMenuGrid"));
        _grid.AddSelectionHandler(new ItemGrid.ItemGridCallback(__currencyButtonClicked));

        List<ListItem> items = new List<ListItem>();
        items.AddRange(new ListItem[]{
            new ReferralItem() {
                // The stats badge shows referrals not yet turned into gifts, e.g. 7 referrals and
                // 3 gifts give 4.
                Id = "StatsPage",
                Name = Localization.Get("ui_ltpreferral_menu_page_stats"),
                Icon = "Prefabs/LTP/UI_LifeTimeReferal_Icon_Stats_1",
                IconSize = new Vector2(64f, 64f),
                Count = Player.Current.Counts.ReferralCount - Player.Current.Counts.ReferralGiftCount,
                OnActivate = _setStatsPage
            },
            new ReferralItem() {
                Id = "GiftsClaimedPage",
                Name = Localization.Get("ui_ltpreferral_menu_page_giftsclaimed"),
                Icon = "Prefabs/LTP/UI_LifeTimeReferal_Icon_Invite_1",
                IconSize = new Vector2(64f, 48f),
                Count = Player.Current.Counts.ReferralGiftCount,
                OnActivate = _setGiftPage
            }
        });

        _grid.SetList(null, items.ToArray());
        SetGroupTitle("StatsPage");
        RepositionAnchor();

        // The handler is removed in _DestroyDialog; if it stayed attached, the counts object would
        // keep calling into a destroyed dialog.
        Player.Current.Counts.PropertyChanged += OnCadetInfoCountsChange;
    }

    private void OnCadetInfoCountsChange(object _sender, PropertyChangedEventArgs _e)
    {
        PropertyNameCollection pc = new PropertyNameCollection(_e);
        // Only a gift-count change updates the badges. Both entries are rewritten because the
        // stats count is derived from the gift count.
        if (pc.Contains("ReferralGiftCount"))
        {
            ListItem gift = _grid.GetList("GiftsClaimedPage");
            gift.Count = Player.Current.Counts.ReferralGiftCount;
            _grid.SetList(gift);
            ListItem stat = _grid.GetList("StatsPage");
            stat.Count = Player.Current.Counts.ReferralCount - Player.Current.Counts.ReferralGiftCount;
            _grid.SetList(stat);
        }
    }

    public void SetGroupTitle(string _id)
    {
        _grid.SetSelected(_id);
    }

    private void RepositionAnchor()
    {
        // The grid's y is half the view height minus 58, e.g. a 600-high view puts it at 242.
        _grid.GetRoot().transform.localPosition = new Vector3(0f, _host.ViewRect.height / 2f - 58f, 0f);
    }

    public IHostedDialog GoBack(IHostingDialog _parent, IHostedDialog _child)
    {
        DialogObject.SetActive(true);
        _host.Title = Localization.Get("title_referral_dialog");
        return this;
    }

    public System.Type DialogType
    {
        get { return GetType(); }
    }

    protected override void _DestroyDialog()
    {
        // Unsubscribing before the grid is destroyed keeps a late count change from reaching a
        // cleared _grid.
        Player.Current.Counts.PropertyChanged -= OnCadetInfoCountsChange;
        ReferenceUtil.DestroyAndClear<UIControl>(ref _currentPage);
        ReferenceUtil.DestroyAndClear<ItemGrid>(ref _grid);

        base._DestroyDialog();
    }

    private void _changePage(UIControl newpage)
    {
        // The old page is always destroyed before the new one is taken; passing null leaves no
        // page shown.
        ReferenceUtil.DestroyAndClear<UIControl>(ref _currentPage);

        _currentPage = newpage;

        if (_currentPage != null)
        {
            UIWidget widget = _currentPage.UIObject.GetComponent<UIWidget>();

            if (widget != null)
            {
                widget.bottomAnchor.target = _bottomAnchor.transform;
                widget.leftAnchor.target = _bottomAnchor.transform;
                widget.rightAnchor.target = _bottomAnchor.transform;
                widget.topAnchor.target = _bottomAnchor.transform;

                // With relative 0 on left and bottom, 1 on right and top, and zero offsets, the
                // page fills the bottom anchor's rectangle.
                widget.bottomAnchor.Set(0f, 0f);
                widget.leftAnchor.Set(0f, 0f);
                widget.rightAnchor.Set(1f, 0f);
                widget.topAnchor.Set(1f, 0f);

                widget.ResetAnchors();
                widget.UpdateAnchors();
            }
            _host.Dialog.AdjustPanelDepth(_currentPage.UIObject);
            UiRefresh.ResetAnchorsRecursive(_currentPage.UIObject);
        }
    }

    private void __currencyButtonClicked(ItemGrid _sender, ListItem _data, bool _selected)
    {
        // Every entry built in _InitializeDialog is a ReferralItem with OnActivate set, so the
        // cast gives a usable item.
        ReferralItem item = _data as ReferralItem;
        item.OnActivate();
    }

    public UIDialog Dialog
    {
        get { return this; }
    }

    public IHostedDialogBackAction BackAction
    {
        get { return this; }
    }

    public static ReferralDialog Show(IHostingDialog _host)
    {
        if (_host == null)
        {
            // Without a host, the first open FullScreenDialog is reused, and a new one is shown
            // only if none exists.
            _host = UIDialog.GetFirstDialogOfType(typeof(GameHost.GUI.Dialog.FullScreenDialog)) as IHostingDialog;
            if (_host == null)
            {
                _host = GameHost.GUI.Dialog.FullScreenDialog.ShowRed();
            }
        }
        ReferralDialog _dialog = UIDialog.CreateDialog<ReferralDialog>(_host, "Prefabs/LTP/UI_LifeTimeReferal");
        _host.HostDialog(_dialog);
        return _dialog;
    }

    private void _setStatsPage()
    {
        _changePage(new GiftsPanel(_bottomAnchor));
    }

    private void _setGiftPage()
    {
        ReferralPanel claimed = new ReferralPanel(_bottomAnchor);
        // Selecting a lord in the gifts-claimed panel opens the player action dialog through
        // OnGiftSelected.
        claimed.SubscribeSelection(new Callback<LordListItem>(OnGiftSelected));

        _changePage(claimed);
    }

    private void OnGiftSelected(LordListItem _item)
    {
        // The screen point is divided by the UI scale, and the rect is centered on it with the
        // item's size, e.g. a 200 by 100 item at (500, 300) gives Rect(400, 250, 200, 100).
        Vector3 anchor = UICamera.current.camera.WorldToScreenPoint(_item.UIObject.transform.position) / StorageHelper.GetUiScale();
        PlayerActionDialog.Show(new Rect(anchor.x - _item.Item.width / 2, anchor.y - _item.Item.height / 2, _item.Item.width, _item.Item.height), _item.Data as Player, this);
    }

    public DialogResult CloseAndReturnHost()
    {
        // The host is read before CloseDialog runs, so the result can still name it.
        IHostingDialog host = _host;
        CloseDialog();
        return DialogResult.FromHost(host);
    }

    private sealed class ReferralItem : ListItem
    {
        public System.Action OnActivate;
    }
}
