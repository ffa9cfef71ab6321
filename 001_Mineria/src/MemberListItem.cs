/*
 * Shows one player as a row of a virtualized ranking list. RowType chooses one of three looks: 0
 * is a full entry with rank, lord, portrait, value and badges; 1 hides the content behind a
 * spinner; 2 shows one other child instead. Setting Data moves the PropertyChanged handler from
 * the old player to the new one and redraws. Index and Total changes reset the button sprites. A
 * click sends ListItemEventArgs for this row to the callback.
 */
using System;
using Mineria.GUI;
using Mineria.Data;
using UnityEngine;
using SH.Model;

public sealed class MemberListItem : UIControl, IVirtualizedListItem
{
	private UIWidget _item;
	private UIButton _button;
	private object _data;
	private int _index;
	private int _total;

	// Views
	private UILabel _rankLabel;
	private UISprite _rankSprite;
	private AttachmentView _lordView;
	private UIPrefabLoader _portraitLoader;
	private UILabel _infoLabel;
	private UILabel _valueLabel;
	private GameObject _badges;

	public MemberListItem(GameObject parent, Callback<ListItemEventArgs> callback) : base("MemberListItem", parent)
	{
		GameObject gameObject = UIObject;
		_item = gameObject.GetComponent<UIWidget>();
		_button = gameObject.GetComponent<UIButton>();
		_rankLabel = gameObject.GetChild<UILabel>("Rank");
		_rankSprite = gameObject.GetChild<UISprite>("RankSprite");
		_lordView = new AttachmentView(gameObject.GetChild("Lord"));
		_portraitLoader = gameObject.GetChild<UIPrefabLoader>("Portrait");
		_infoLabel = gameObject.GetChild<UILabel>("Info");
		_valueLabel = gameObject.GetChild<UILabel>("Value");
		_badges = gameObject.GetChild("Badges");
		UIEventListener.Get(gameObject).onClick = (GameObject go) => callback(new ListItemEventArgs(this));
	}

	/// <summary>
	/// the item representing this instance
	/// </summary>
	public UIWidget Item
	{
		get
		{
			return _item;
		}
	}

	/// <summary>
	/// The data backing the item
	/// </summary>
	public object Data
	{
		get
		{
			return _data;
		}
		set
		{
			// Assigning the same object is ignored, so the handler is attached at most once per
			// player.
			if (_data != value)
			{
				Unregister();
				_data = value;
				Register();
				RefreshData();
			}
		}
	}

	/// <summary>
	/// The index of the data in the list
	/// </summary>
	public int Index
	{
		get { return _index;}
		// This resets the sprites but does not redraw, so the rank text keeps the old index until
		// RefreshData runs again.
		set
		{
			if (_index != value)
			{
				_index = value;
				ResetButtonSprites();
			}
		}
	}

	/// <summary>
	/// The total size of the data list
	/// </summary>
	public int Total
	{
		get { return _total;}
		set
		{
			if (_total != value)
			{
				_total = value;
				ResetButtonSprites();
			}
		}
	}

	protected override void _DisposeInternal()
	{
		// Clearing Data detaches the handler, so player updates stop redrawing a disposed row.
		Data = null;
		base._DisposeInternal();
	}

	void Register()
	{
		var entity = _data as ObservableEntity;
		if (entity != null)
		{
			entity.PropertyChanged += RefreshData;
		}
	}

	void Unregister()
	{
		var entity = _data as ObservableEntity;
		if (entity != null)
		{
			entity.PropertyChanged -= RefreshData;
		}
	}

	void RefreshData(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		RefreshData();
	}

	void ResetButtonSprites()
	{
		_button.normalSprite = _button.hoverSprite = StringTable.Get2(1990713068);
		_button.pressedSprite = _button.disabledSprite = StringTable.Get2(1990712973);
	}

	void RefreshData()
	{
		Player player = _data as Player;
		// Data that is not a Player leaves the row untouched, sprites included.
		if (player == null)
		{
			return;
		}

		// Read before the switch because rows 1 and 2 force it off. Any other RowType keeps the
		// current visibility and applies only the highlight.
		bool selected = player.IsSelected;

		switch (player.RowType)
		{
			case 0:
				UIObject.GetComponent<UISprite>().enabled = true;
				UIObject.GetChild(StringTable.Get2(1990712681)).SetActive(true);
				UIObject.GetChild(StringTable.Get2(1990717835)).SetActive(true);
				UIObject.GetChild(StringTable.Get2(1990713157)).SetActive(true);
				UIObject.GetChild(StringTable.Get2(1990709188)).SetActive(true);
				UIObject.GetChild("SearchSpinner").SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990717830)).SetActive(false);

				// The rank argument is one-based, so index 0 shows 1. The sprite shows only for
				// indices 0 to 98.
				_rankLabel.text = string.Format(StringTable.Get2(1990717842), Index + 1);
				_rankSprite.enabled = Index < 99;
				_lordView.SetLord(LordInfo.FromUser(player));
				_portraitLoader.Prefab = player.PortraitPrefab;
				_valueLabel.text = player.UserStatsValue.ToString("N0");

				// Both badges are hidden first, so a reused row never keeps the previous player's
				// badge.
				_badges.GetChild(StringTable.Get2(1990708984)).SetActive(false);
				_badges.GetChild(StringTable.Get2(1990697040)).SetActive(false);

				String statsType = player.StatsType;
				if (statsType != null)
				{
					if (statsType == StringTable.Get2(1990708984))
					{
						_badges.GetChild(StringTable.Get2(1990708984)).SetActive(true);
						_badges.GetChild(StringTable.Get2(1990697040)).SetActive(false);
					}
					else if (statsType == StringTable.Get2(1990697040))
					{
						_badges.GetChild(StringTable.Get2(1990708984)).SetActive(false);
						_badges.GetChild(StringTable.Get2(1990697040)).SetActive(true);
					}
					else if (statsType == StringTable.Get2(1990717885))
					{
						// For this stats type, the value is shown as a duration in seconds,
						// replacing the number set above.
						_valueLabel.text = TimeFormatter.FormatSeconds(player.UserStatsValue);
					}
				}

				// The guild name appears in the info line only when guild info exists.
				if (player.GuildInfo != null)
				{
					_infoLabel.text = TimeFormatter.FormatLocalized(StringTable.Get2(1990717243), new object[] { player.Level, player.GuildInfo.GuildName });
				}
				else
				{
					_infoLabel.text = TimeFormatter.FormatLocalized(StringTable.Get2(1990708666), new object[] { player.Level });
				}

				// Anchors are reset after the texts change, so they are recomputed for the new
				// contents.
				UiRefresh.ResetAnchorsRecursive(UIObject.GetChild(StringTable.Get2(1990709188)));
				break;

			case 1:
				UIObject.GetComponent<UISprite>().enabled = false;
				UIObject.GetChild(StringTable.Get2(1990712681)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990717835)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990713157)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990709188)).SetActive(false);
				UIObject.GetChild("SearchSpinner").SetActive(true);
				UIObject.GetChild(StringTable.Get2(1990717830)).SetActive(false);
				selected = false;
				break;

			case 2:
				UIObject.GetComponent<UISprite>().enabled = false;
				UIObject.GetChild(StringTable.Get2(1990712681)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990717835)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990713157)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990709188)).SetActive(false);
				UIObject.GetChild("SearchSpinner").SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990717830)).SetActive(true);
				selected = false;
				break;
		}

		if (selected)
		{
			// Selected rows show the pressed sprite in the normal and hover states too; all other
			// rows get the default sprites back.
			_button.normalSprite = _button.hoverSprite = _button.pressedSprite;
		}
		else
		{
			ResetButtonSprites();
		}
	}
}
