/*
 * Search panel that lists players found by nickname in a virtualized list. A term of at least
 * three characters clears the list, shows the spinner and sends one of two requests: a plain
 * nickname search, or one limited to the current player's faction. The reply, handled on the main
 * thread, refills the ObservableList that the view is bound to. Row clicks select one player,
 * deselect the rest and are forwarded to listeners added through AddSelectionListener.
 */
using System;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Data;

using UnityEngine;

public sealed class GuildSearchControl : UIControl
{
    private VirtualizedListView _virtualizedListView;
    private UIInput _labelInput;
    private UISprite _spinner;
    private UILabel _emptyListLabel;
    private ObservableList<Player> _castleList;
    private bool _showNames;
    private DisposableEvent _selectionEvent = new DisposableEvent();

    public GuildSearchControl(GameObject obj, bool showNames) : base("DeclareWarDialog", obj)
    {
        Vector2 sz = StorageHelper.GetUiSize();

        UIWidget listFrame = this.UIObject.GetChild<UIWidget>("Frame");
        // Size and offset follow the UI size. For a 1280×720 UI, the frame is 1280 − 580 = 700
        // wide and sits at y = (720 − 128)/2 − 360 = −64.
        listFrame.width = (int)(sz.x - 580);

        listFrame.transform.localPosition = new Vector3(0,(sz.y - 128) / 2 - 360,0);
        _showNames = showNames;

        _castleList  = new ObservableList<Player>();
        _virtualizedListView = UIObject.GetChild<VirtualizedListView>(new object[] { "SearchList", "Frame" });
        _virtualizedListView.Factory = new ListItemFactory6(OnRowSelected);
        // The list is bound once here; searches change its contents but never replace it.
        _virtualizedListView.Data = _castleList;

        _spinner = _virtualizedListView.GetChild<UISprite>(new object[] { "SearchSpinner" });
        _emptyListLabel = _virtualizedListView.GetChild<UILabel>(new object[] { "EmptySearchListLabel" });

        _labelInput = UIObject.GetChild<UIInput>(new object[] { "Container", "LabelInput" });
        _labelInput.GetEventListener().onSubmit = OnSearch;

        _labelInput.label.width = (int)StorageHelper.GetUiSize().x - 1108;
        UIObject.GetChild(new object[] { "Container", "SearchButton" }).GetEventListener().onClick = OnSearch;

        _emptyListLabel.gameObject.SetActive(true);
        _emptyListLabel.text = Localization.Get(!_showNames ? StringTable.Get2(1990717710) : StringTable.Get2(1990717792));
    }

    public void AddSelectionListener(Callback<ListItemEventArgs> listener)
    {
        _selectionEvent.Register(listener);
    }

    public void RemoveSelectionListener(Callback<ListItemEventArgs> listener)
    {
        _selectionEvent.Unregister(listener);
    }

    void OnRowSelected(ListItemEventArgs eventInfo)
    {
        var player = eventInfo.Data as Player;
        if (player != null)
        {
            // The clicked player is marked before the loop, so the identity check keeps it
            // selected while every other selected row is cleared.
            player.IsSelected = true;

            for (Int32 i = 0;i<_castleList.Count;i++)
            {
                if (_castleList[i].IsSelected && _castleList[i] != player)
                {
                    _castleList[i].IsSelected = false;
                }
            }
        }

        // Listeners are notified even when the row's data is not a Player.
        _selectionEvent.Invoke(eventInfo);
    }

    void OnSearch(GameObject go)
    {
        // The null check comes first, so Length is never read on null. For example, "ab" gets the
        // too-short error and "abc" is searched.
        if (!String.IsNullOrEmpty(_labelInput.value) && _labelInput.value.Length >= 3)
        {
            _spinner.gameObject.SetActive(true);

            _emptyListLabel.gameObject.SetActive(false);
            _castleList.Clear();

            ClaimRewardPayload payload;

            if (_showNames)
            {
                ProductTable request = new ProductTable();
                payload = new ClaimRewardPayload();
                payload.Nickname = _labelInput.value;
                request.Send(payload).SetMainThreadHandler(OnSearchCompleted);
            }
            else
            {
                PlayerFactionSearchRequest request = new PlayerFactionSearchRequest();
                payload = new ClaimRewardPayload();
                payload.Nickname = _labelInput.value;
                payload.Tier = Player.Current.Faction;
                request.Send(payload).SetMainThreadHandler(OnFactionSearchCompleted);
            }
        }
        else
        {
            MessageBox.ShowError(ServerErrorCode.ERROR_SEARCH_TERM_TOO_SHORT);
        }
    }

    void OnSearchCompleted(ClaimRewardResponse response, Message error)
    {
        if ((response != null) && (response.Error == null))
        {
            PopulateList(response.Results);
        }
    }

    void OnFactionSearchCompleted(ClaimRewardResponse response, Message error)
    {
        if ((response != null) && (response.Error == null))
        {
            PopulateList(response.Results);
        }
    }

    void PopulateList(Player[] results)
    {
        // A reply can arrive after disposal, so the widgets are touched only while the control is
        // alive.
        if (!_isDisposed)
        {
            _spinner.gameObject.SetActive(false);

            _castleList.Clear();

            _castleList.AddRange(results);

            // An empty result brings the label back with a no-castle message, replacing the prompt
            // set in the constructor.
            if (results.Length == 0)
            {
                _emptyListLabel.gameObject.SetActive(true);
                _emptyListLabel.text = Localization.Get("SEARCH NO CASTLE");
            }
        }
    }

    protected override void _DisposeInternal()
    {
        _selectionEvent.Dispose();
        ReferenceUtil.DestroyAndClear(ref _virtualizedListView);
        base._DisposeInternal();
    }
}
