/*
 * Shows one guild as a row of a virtualized list: badge, name line, stats line, honor total,
 * faction prefab, and a held highlight when the guild is selected. Setting Data moves the
 * PropertyChanged handler from the old object to the new one and redraws. Later property changes
 * redraw the row again. A click passes this item to the constructor's callback.
 */
using System;
using Mineria.GUI;
using Mineria.Network;

using Mineria.Data;
using Mineria.Utils;
using UnityEngine;
using SH.Model;

public sealed class GuildListItem : UIControl, IVirtualizedListItem
{
    private UIWidget _item;
    private object _data;
    private int _index;
    private int _total;
    private DualLayerPrefabView _current;
    private UILabel _titleLabel;
    private UILabel _subtitleLabel;
    private UILabel _highscoreLabel;
    private UIButton _allianceButton;
    private UIPrefabLoader _prefab;

    public GuildListItem(GameObject parent, Callback<GuildListItem> callback) : base("GuildListItem", parent)
    {
        GameObject gameObject = UIObject;
        _item = gameObject.GetComponent<UIWidget>();
        _allianceButton = gameObject.GetComponent<UIButton>();
        _current = new DualLayerPrefabView(gameObject.GetChild("Badge"));
        _titleLabel = gameObject.GetChild<UILabel>("Title");
        _subtitleLabel = gameObject.GetChild<UILabel>("Subtitle");
        _highscoreLabel = gameObject.GetChild<UILabel>("Highscore");
        _prefab = gameObject.GetChild<UIPrefabLoader>("Faction");
        UIEventListener.Get(gameObject).onClick = (GameObject go) => callback(this);
    }

    /// <summary>
    /// the queue item representing this instance
    /// </summary>
    public UIWidget Item
    {
        get
        {
            return _item;
        }
    }

    /// <summary>
    /// The data backing the queue item
    /// </summary>
    public object Data
    {
        get
        {
            return _data;
        }
        set
        {
            // This is a reference comparison, so assigning the same object again neither attaches
            // the handler twice nor redraws.
            if (_data != value)
            {
                // This must run while _data still holds the old object; otherwise its handler
                // would stay attached and keep redrawing this reused row.
                Unregister();

                _data = value;

                Register();
                UpdateData();
            }
        }
    }

    /// <summary>
    /// The index of the data in the list
    /// </summary>
    public int Index
    {
        get { return _index; }
        set { _index = value; }
    }

    /// <summary>
    /// The total size of the data list
    /// </summary>
    public int Total
    {
        get { return _total; }
        set { _total = value; }
    }

    protected override void _DisposeInternal()
    {
        // The handler is detached before the badge view is destroyed. A null Data draws nothing,
        // since null is not a Guild.
        Data = null;
        ReferenceUtil.DestroyAndClear(ref _current);
        base._DisposeInternal();
    }

    void Register()
    {
        var entity = _data as ObservableEntity;
        if (entity != null)
        {
            entity.PropertyChanged += UpdateData;
        }
    }

    void Unregister()
    {
        var entity = _data as ObservableEntity;
        if (entity != null)
        {
            entity.PropertyChanged -= UpdateData;
        }
    }

    void UpdateData(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        UpdateData();
    }

    void UpdateData()
    {
        Guild info = _data as Guild;
        // Data that is not a Guild, or a badge view that has already been cleared, leaves the
        // labels unchanged.
        if (info != null && _current != null)
        {
            _current.SetStyle(BadgeStyle.Unpack(info.CoA));

            _titleLabel.text = string.Format(Localization.Get("WAR INTERFACE_4004919"), info.Name, info.ShortCode);

            // With gifts disabled, the format uses only arguments 1 and 2 of the same array,
            // dropping war points and tier.
            _subtitleLabel.text = TimeFormatter.FormatLocalized
            (
                !GameConfig.Current.GuildGiftDisabled ? "WAR POINTS: {0}. MEMBERS: {1}/{2}. TIER: {3}" : "MEMBERS: {1}/{2}",
                new object[]
                {
                    info.Honor,
                    info.MemberCount,
                    GameConfig.Current.MaximumGuildMembers,
                    info.GiftLevel
                }
            );

            _highscoreLabel.text = info.Honor.ToString("N0");

            _prefab.Prefab = Player.GetGuildPrefab(info.Faction);

            // The pressed sprite is copied into the normal and hover states, so the highlight
            // stays while the pointer is away.
            if (info.IsSelected)
            {
                _allianceButton.normalSprite = _allianceButton.hoverSprite = _allianceButton.pressedSprite;
            }
            else
            {
                _allianceButton.normalSprite = _allianceButton.hoverSprite = StringTable.Get2(1990713068);
            }
        }
    }

    public delegate void ItemSelectedHandler(GuildListItem item);
}
