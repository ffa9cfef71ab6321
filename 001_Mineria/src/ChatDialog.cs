/*
 * Builds the chat screen, with a world channel and a guild channel chosen by two tabs, and a list
 * row, LordListItem, that shows one player. ChatDialog binds its virtualized list to the static
 * world or guild message log. It keeps an unsent draft for each channel in PlayerPrefs and saves
 * the chosen channel so the next opening starts on it. A sent message is added to a local log
 * first and then sent to the server under a new id. While the player is chat-banned, the world
 * view shows a notice whose countdown is refreshed by the update manager until the ban ends.
 */
using System;
using UnityEngine;

internal sealed class LordListItem : Mineria.GUI.UIControl, IUpdatable, Mineria.GUI.IVirtualizedListItem
{
	/// <summary>
	/// Runs on the update manager's Normal interval while a gift is attached. Before expiry the
	/// name label shows the remaining time, which is ReferralGiftDuration minus the seconds since
	/// PurchaseDateUtc: a duration of 86400 and a purchase 3600 s ago show 82800 s, formatted.
	/// After expiry it shows a fixed text, grays the gift portrait and unregisters itself, which
	/// stops the countdown.
	/// </summary>
	public void OnUpdate()
	{
		if (_invitation != null)
		{
			if (_invitation.IsReferralGiftExpired == false)
			{
				_nameLabel.text = TimeFormatter.FormatLocalized(StringTable.Get2(1990714325), new object[] { TimeFormatter.FormatSecondsStyled(GameConfig.Current.ReferralGiftDuration - (float) (ServerClock.GetUtcNow() - _invitation.PurchaseDateUtc).TotalSeconds, TimeFormatter.TimeFormatStyle.Normal) });
			}
			else
			{
				_nameLabel.text = Localization.Get(StringTable.Get2(1990714250));
				UIObject.GetChild(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990705837) }).Grayscale(_invitation.IsReferralGiftExpired);
				Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
			}
		}
	}

	/// <summary>
	/// The row is a new child of the list's container, from the row layout.
	/// </summary>
	public LordListItem(GameObject container, LordItemHandler handler) : base(RowPrefab, container)
	{
		// Each child is looked up once here and cached. A click on the row's root object passes
		// this row to the handler the caller supplied.
		GameObject gameObject	= UIObject;
		_widget			= gameObject.GetComponent<UIWidget>();
		_messageButton	= gameObject.GetComponent<UIButton>();
		_lordInfo		= new AttachmentView(gameObject.GetChild("Lord"));
		_fromLabel		= gameObject.GetChild<UILabel>("From");
		_levelLabel		= gameObject.GetChild<UILabel>("Level");
		_nameLabel		= gameObject.GetChild<UILabel>("Name");
		_prefabLoader	= gameObject.GetChild<Mineria.GUI.UIPrefabLoader>("Portrait");
		UIEventListener.Get(gameObject).onClick = (GameObject go) => handler(this);
	}

	public UIWidget			Item		{ get { return (_widget); } }

	/// <summary>
	/// Setting the same object again does nothing. On a change, the old entity's listener is
	/// removed before the field is replaced, so a row reused for another object stops reacting to
	/// the previous one; the row is then redrawn.
	/// </summary>
	public object			Data
	{
		get { return (_data); }
		set
		{
			if (_data != value)
			{
				_StopDataPropertyListeners();
				_data		= value;
				_StartDataPropertyListeners();
				_HandleDataChanged();
			}
		}
	}

	public int				Index		{ get { return (_index); } set { _index = value; } }
	public int				Total		{ get { return (_total); } set { _total = value; } }

	/// <summary>
	/// Clearing Data goes through the setter, which detaches the property listener from the last
	/// entity before the base disposal runs.
	/// </summary>
	protected override void _DisposeInternal()
	{
		Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
		Data					= null;

		base._DisposeInternal();
	}

	private void _StartDataPropertyListeners()
	{
		// Only ObservableEntity data raises change events; other data is drawn once and not
		// watched.
		Mineria.Data.ObservableEntity entity	= _data as Mineria.Data.ObservableEntity;

		if (entity != null)
		{
			entity.PropertyChanged		+= _Data_OnPropertyChanged;
		}
	}

	private void _StopDataPropertyListeners()
	{
		Mineria.Data.ObservableEntity entity	= _data as Mineria.Data.ObservableEntity;

		if (entity != null)
		{
			entity.PropertyChanged		-= _Data_OnPropertyChanged;
		}
	}

	/// <summary>
	/// Any property change redraws the whole row, because the property name is not checked.
	/// </summary>
	private void _Data_OnPropertyChanged(object o_sender, System.ComponentModel.PropertyChangedEventArgs e_args)
	{
		_HandleDataChanged();
	}

	/// <summary>
	/// Only Player data is drawn, and any other object leaves the row as it was. The gift state is
	/// reset first by clearing the field, unregistering the countdown and hiding the gift portrait,
	/// so a reused row never keeps the previous player's gift.
	/// </summary>
	private void _HandleDataChanged()
	{
		if (_data is Player)
		{
			Player localUser = _data as Player;
			_lordInfo.Set(SH.Model.LordInfo.FromUser(localUser));

			_levelLabel.text = localUser.Level.ToString();
			_prefabLoader.Prefab = localUser.PortraitPrefab;
			_invitation = null;
			Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
			GameObject giftPortrait	= UIObject.GetChild(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990705837) });
			giftPortrait.SetActive(false);

			// Only the first gift the current player holds for this user is shown. A null or empty
			// result leaves the portrait hidden with no countdown.
			GiftData[]	gifts	= Player.Current.Gifts.GetGifts(localUser.UserID);
			if (gifts != null && gifts.Length > 0)
			{
				_invitation	= gifts[0];
			}

			if (_invitation != null)
			{
				giftPortrait.SetActive(true);
				giftPortrait.Grayscale(_invitation.IsReferralGiftExpired);
				Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
				// Called at once so the label is right before the first update tick.
				OnUpdate();
			}

			// With a guild, the line shows the guild name, short code and continent; without one,
			// it shows only the continent.
			if (localUser.GuildInfo != null)
			{
				_fromLabel.text		= string.Format(StringTable.Get2(1990720871), localUser.GuildInfo.GuildName, localUser.GuildInfo.GuildShortCode, localUser.Continent.Name);
			}
			else
			{
				_fromLabel.text		= string.Format(StringTable.Get2(1990720782), localUser.Continent.Name);
			}

			// A selected player's row uses the pressed sprite for both the normal and hover
			// states, so it stays highlighted while IsSelected is true.
			if (localUser.IsSelected)
			{
				string	sprite			= _messageButton.pressedSprite;

				_messageButton.hoverSprite	= sprite;
				_messageButton.normalSprite	= sprite;
			}
			else
			{
				string	sprite			= StringTable.Get2(1990713068);

				_messageButton.hoverSprite	= sprite;
				_messageButton.normalSprite	= sprite;
			}
		}
	}

	public delegate void LordItemHandler(LordListItem o_item);

	private const string		RowPrefab	= "LordListItem";

	private UIWidget			_widget;
	private object				_data;
	private int					_index;
	private int					_total;
	private AttachmentView		_lordInfo;
	private UIButton			_messageButton;
	private UILabel				_fromLabel;
	private UILabel				_levelLabel;
	private UILabel				_nameLabel;
	private Mineria.GUI.UIPrefabLoader			_prefabLoader;
	/// <summary>
	/// The gift whose expiry OnUpdate counts down; it is null when the shown player has none.
	/// </summary>
	private GiftData			_invitation;

}

public sealed class ChatDialog : Mineria.GUI.UIDialog, IDisposable, IUpdatable, Mineria.GUI.IHostedDialog, Mineria.GUI.IHostedDialogBackAction
{
	/// <summary>
	/// Channel numbers, also stored in PlayerPrefs and appended to the draft key, so each channel's
	/// draft is saved separately.
	/// </summary>
	private const int			kWorldChannel		= 0;
	private const int			kGuildChannel		= 1;

	private int									_currentChat;
	private ItemGrid							_island;
	private Mineria.GUI.VirtualizedListView2		_chatList;
	private UIInput								_chatInput;
	private GuildApplyControl					_clanLoginShadow;
	private GameObject							_notice;

	public ChatDialog()
	{
	}

	public bool				IsWorldMode()		{ return (_currentChat == kWorldChannel); }

	/// <summary>
	/// While the player is chat-banned, the notice label shows the time left until
	/// Player.Current.ChatBan. Once the ban is over, or the dialog is disposed, the callback is
	/// removed. If the world channel is open, it is then rebuilt so the list replaces the notice.
	/// </summary>
	public void OnUpdate()
	{
		if (IsDisposed == false && Player.Current.IsChatBanned)
		{
			_notice.GetChild<UILabel>(StringTable.Get2(1990702965)).text = TimeFormatter.FormatDuration(Player.Current.ChatBan - ServerClock.GetUtcNow());
		}
		else
		{
			Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
			if (IsDisposed == false && _currentChat == kWorldChannel)
			{
				_ShowChat();
			}
		}
	}

	/// <summary>
	/// When the tab grid reports more than one item, back switches the tab selection and returns
	/// false, so the host stays on this dialog; otherwise it returns true.
	/// </summary>
	public bool OnBack(Mineria.GUI.IHostingDialog o_hosting)
	{
		if (_island.GetCount() > 1)
		{
			_island.ChangeSelection();
			return (false);
		}

		return (true);
	}

	/// <summary>
	/// When another dialog is put over this one (o_hosted not null), this one is only hidden so
	/// GoBack can show it again. When it is removed with nothing in its place, it is disposed.
	/// </summary>
	public void OnRemoved(Mineria.GUI.IHostingDialog o_hosting, Mineria.GUI.IHostedDialog o_hosted)
	{
		if (o_hosted != null)
		{
			DialogObject.SetActive(false);
		}
		else
		{
			Dispose();
		}
	}

	public Mineria.GUI.UIDialog		Dialog { get { return (this); } }
	public Mineria.GUI.IHostedDialogBackAction			BackAction { get { return (this); } }

	/// <summary>
	/// Undoes the hiding done in OnRemoved and sets the host title again.
	/// </summary>
	public Mineria.GUI.IHostedDialog GoBack(Mineria.GUI.IHostingDialog o_hosting, Mineria.GUI.IHostedDialog o_hosted)
	{
		DialogObject.SetActive(true);
		_host.Title					= Localization.Get(StringTable.Get2(1990658537));
		return (this);
	}


	public Type DialogType	{ get { return (GetType()); } }

	/// <summary>
	/// Looks up the input, send button, list and ban notice, restores the draft, builds the two
	/// tabs, subscribes to the logs and the player, and then selects the channel saved in
	/// PlayerPrefs.
	/// </summary>
	protected void _InitializeDialog()
	{
		_host.Title					= Localization.Get(StringTable.Get2(1990658537));
		_chatInput					= DialogObject.GetChild<UIInput>(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990707321), StringTable.Get2(1990707318) });
		DialogObject.GetChild(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990707321), StringTable.Get2(1990707207) }).GetEventListener().onClick		= _Button_OnClick;
		// _currentChat has not been assigned yet and is still 0, so the world channel's draft is
		// loaded first.
		_chatInput.value			= PlayerPrefs.GetString(StringTable.Get2(1990658555) + _currentChat, string.Empty);

		UILabel		inputLabel		= _chatInput.GetChild<UILabel>(new object[] { StringTable.Get2(1990699542) });
		// The label width is the UI width minus 1108 units, in the label's own scale: a 1920-wide
		// UI gives 812 at scale 1 and 406 at scale 2.
		inputLabel.width				= (int)((StorageHelper.GetUiSize().x - 1108f) / inputLabel.transform.localScale.x);
	
		_chatList					= DialogObject.GetChild<Mineria.GUI.VirtualizedListView2>(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990699686) });
		// The list gets the UI size minus 580 units of width, at full height.
		_chatList.ViewSize			= StorageHelper.GetUiSize() - new Vector2(580f, 0f);
		_chatList.Factory			= new ListItemFactory5(new Callback<HelpRequestItem>(_ChatListItem_Clicked));
		_notice						= DialogObject.GetChild(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990658436), StringTable.Get2(1990658453) });

		// Selected grid items go to _IslandGroup_OnItemSelected, which runs the tab's onSelect;
		// viewport moves reset the grid's scroll view.
		_island						= new ItemGrid(DialogObject.GetChild(new object[] { StringTable.Get2(1990713157), StringTable.Get2(1990719509) }));
		_island.SetItemSelectedHandler(new ItemGrid.ItemGridCallback(_IslandGroup_OnItemSelected));
		_island.AddViewportMovedHandler(new EventHandler(_Parent_OnClick));

		// Index 0 is the world tab and index 1 the guild tab. The keys set here are the ones later
		// passed to ChangeSelection and SetSelection.
		ListItem[]	tabs		= new ListItem[2];
		ChatTab		tab;

		tab							= new ChatTab();
		tab.Key						= StringTable.Get2(1990658464);
		tab.Text					= Localization.Get(StringTable.Get2(1990658481));
		tab.SpriteName				= StringTable.Get2(1990658374);
		tab.Size					= new Vector2(72f, 70f);
		tab.onSelect				= _CrossClicked;
		tabs[0]						= tab;

		tab							= new ChatTab();
		tab.Key						= StringTable.Get2(1990658409);
		tab.Text					= Localization.Get(StringTable.Get2(1990658426));
		tab.SpriteName				= StringTable.Get2(1990658304);
		tab.Size					= new Vector2(104f, 66f);
		tab.onSelect				= _VIPClicked;
		tabs[1]						= tab;

		_island.Create(null, tabs);

		// The logs are static, so selection flags left by clicks in an earlier opening are cleared
		// here.
		for (int i = 0; i < ChatLogs.WorldChat.Count; ++i)
		{
			ChatLogs.WorldChat[i].IsSelected	= false;
		}

		ChatLogs.WorldChat.CollectionChanged		+= _WorldChat_OnCollectionChanged;

		for (int i = 0; i < ChatLogs.GuildChat.Count; ++i)
		{
			ChatLogs.GuildChat[i].IsSelected		= false;
		}

		ChatLogs.GuildChat.CollectionChanged		+= _GuildChat_OnCollectionChanged;
		_HandleViewportMoved();

		// A saved value other than 0 or 1 selects no tab.
		switch (PlayerPrefs.GetInt(StringTable.Get2(1990658323), kWorldChannel))
		{
			case kWorldChannel:		_island.ChangeSelection(StringTable.Get2(1990658464)); break;
			case kGuildChannel:		_island.ChangeSelection(StringTable.Get2(1990658409)); break;
		}

		// Each handler added in this method is removed in _DestroyDialog; without that, the static
		// logs and the current player would keep calling into a destroyed dialog.
		Player.Current.PropertyChanged	+= _User_OnPropertyChanged;
	}

	/// <summary>
	/// Rebuilds the world view when the watched property of the current player changes. The guild
	/// view ignores this.
	/// </summary>
	void _User_OnPropertyChanged(object o_sender, System.ComponentModel.PropertyChangedEventArgs e_args)
	{
		Mineria.Data.PropertyNameCollection	properties	= new Mineria.Data.PropertyNameCollection(e_args);
		if (properties.Contains(new object[] { StringTable.Get2(1990658364) }) && IsWorldMode())
		{
			_ShowChat();
		}
	}

	/// <summary>
	/// Shows the empty-state object only while the open channel's log has no messages. The event
	/// args are not read, so the show methods call this with null to set the state at once.
	/// </summary>
	void _WorldChat_OnCollectionChanged(object o_sender, Mineria.Data.CollectionChangedEventArgs e_args)
	{
		if (IsWorldMode())
		{
			DialogObject.GetChild(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990706685), StringTable.Get2(1990717830) }).SetActive(ChatLogs.WorldChat.Count == 0);
		}
	}

	/// <summary>
	/// Same check for the guild log, and only while the guild channel is open.
	/// </summary>
	void _GuildChat_OnCollectionChanged(object o_sender, Mineria.Data.CollectionChangedEventArgs e_args)
	{
		if (_currentChat == kGuildChannel)
		{
			DialogObject.GetChild(new object[] { StringTable.Get2(1990713201), StringTable.Get2(1990706685), StringTable.Get2(1990717830) }).SetActive(ChatLogs.GuildChat.Count == 0);
		}
	}

	/// <summary>
	/// Saves the open channel's draft before the controls are destroyed, so reopening the dialog
	/// restores it.
	/// </summary>
	protected override void _DestroyDialog()
	{
		Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
		PlayerPrefs.SetString(StringTable.Get2(1990658555) + _currentChat, _chatInput.value);

		ReferenceUtil.DestroyAndClear(ref _island);
		ReferenceUtil.DestroyAndClear(ref _chatList);
		ReferenceUtil.DestroyAndClear(ref _clanLoginShadow);

		Player.Current.PropertyChanged			-= _User_OnPropertyChanged;
		ChatLogs.WorldChat.CollectionChanged	-= _WorldChat_OnCollectionChanged;
		ChatLogs.GuildChat.CollectionChanged	-= _GuildChat_OnCollectionChanged;

		base._DestroyDialog();
	}

	/// <summary>
	/// Blank input sends nothing and keeps the draft. A world message needs no active ban, and a
	/// guild message needs guild membership; a refused send shows a message box. Afterwards the
	/// input and its saved draft are cleared in every case, including a refused send.
	/// </summary>
	private void 		_Submit()
	{
		if (string.IsNullOrEmpty(_chatInput.value) == false)
		{
			ChatLogs	newMessage;
			PairRequest	request;
			switch (_currentChat)
			{
				case kWorldChannel:
				if (Player.Current.IsChatBanned == false)
				{
					// The message is added to the local log before the request goes out, so it
					// appears at once. The request pairs the new id (Primary) with the text
					// (Secondary).
					newMessage	= _SendClanMessage(_chatInput.value, ChatLogs.WorldChat);
					WorldChatSender c2sRequest = new WorldChatSender();
					request = new PairRequest();
					request.Secondary = newMessage.Message;
					request.Primary = newMessage.UniqueID;
					c2sRequest.Send(request);
				}
				else
				{
					MessageBox.ShowError(ServerErrorCode.ERROR_CHAT_BANNED);
				}
				break;

				case kGuildChannel:
				if (Player.Current.GuildInfo != null)
				{
					newMessage	= _SendClanMessage(_chatInput.value, ChatLogs.GuildChatOrigin);
					GuildChatSender c2sRequest = new GuildChatSender();
					request = new PairRequest();

					request.Secondary = newMessage.Message;
					request.Primary = newMessage.UniqueID;
					c2sRequest.Send(request);
				}
				else
				{
					MessageBox.ShowMessage(Localization.Get(StringTable.Get2(1990658250)));
				}
				break;
			}

			_chatInput.value			= string.Empty;
			PlayerPrefs.SetString(StringTable.Get2(1990658555) + _currentChat, string.Empty);
		}
	}

	/// <summary>
	/// Builds a message with a new GUID, the server time and the current player's lord info, adds
	/// it to the given log and re-sorts that log. When the config has a sticker token, the text is
	/// formatted with it, and the returned entry carries the formatted text that _Submit sends.
	/// </summary>
	private ChatLogs	_SendClanMessage(string o_message, Mineria.Data.ObservableList<ChatLogs> o_list)
	{
		ChatLogs newMessage					= new ChatLogs();
		newMessage.UniqueID					= System.Guid.NewGuid().ToString();
		newMessage.Message					= o_message;
		newMessage.DateUtc					= ServerClock.GetUtcNow();
		newMessage.LordInfo					= SH.Model.LordInfo.FromUser(Player.Current);
		ChatLogs		copiedMessage		= newMessage;

		if (string.IsNullOrEmpty(GameConfig.Current.ChatStickerToken) == false)
		{
			copiedMessage.Message			= string.Format(StringTable.Get2(1990658262), GameConfig.Current.ChatStickerToken, copiedMessage.Message);
		}

		o_list.Add(copiedMessage);
		o_list.Sort();
		return (copiedMessage);
	}

	/// <summary>
	/// Switches to the world channel. It saves the old channel's draft, stores channel 0 as the one
	/// to reopen, loads the world draft and removes any guild application panel.
	/// </summary>
	private void _ShowChat()
	{
		Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
		PlayerPrefs.SetString(StringTable.Get2(1990658555) + _currentChat, _chatInput.value);

		_currentChat				= kWorldChannel;
		PlayerPrefs.SetInt(StringTable.Get2(1990658323), _currentChat);

		_chatInput.value			= PlayerPrefs.GetString(StringTable.Get2(1990658555) + _currentChat, string.Empty);
		ReferenceUtil.DestroyAndClear(ref _clanLoginShadow);
		_chatList.transform.parent.gameObject.SetActive(true);
		_host.Dialog.AdjustPanelDepth(_host.Dialog.DialogObject);
		_chatList.Reset();
		// During a ban only the notice is shown and OnUpdate counts down. The list is bound to
		// WorldChat only when there is no ban, and OnUpdate calls this method again when the ban
		// ends.
		_notice.SetActive(Player.Current.IsChatBanned);
		_island.SetSelection(StringTable.Get2(1990658464));

		if (Player.Current.IsChatBanned)
		{
			Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
			OnUpdate();
		}
		else
		{
			_chatList.Data			= ChatLogs.WorldChat;
			_WorldChat_OnCollectionChanged(this, null);
		}
	}

	/// <summary>
	/// Switches to the guild channel in the same way. Without a guild, the list is hidden and an
	/// application panel takes its place; any earlier panel is destroyed first, so two panels never
	/// stack.
	/// </summary>
	private void _ShowGuild()
	{
		Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
		_notice.SetActive(false);

		PlayerPrefs.SetString(StringTable.Get2(1990658555) + _currentChat, _chatInput.value);

		_currentChat				= kGuildChannel;
		PlayerPrefs.SetInt(StringTable.Get2(1990658323), _currentChat);

		if (Player.Current.GuildInfo != null)
		{
			ReferenceUtil.DestroyAndClear(ref _clanLoginShadow);
			_chatList.transform.parent.gameObject.SetActive(true);
			_host.Dialog.AdjustPanelDepth(_host.Dialog.DialogObject);
			_chatList.Reset();
			_chatList.Data					= ChatLogs.GuildChat;
			_island.SetSelection(StringTable.Get2(1990658409));

			_GuildChat_OnCollectionChanged(this, null);
			_chatInput.value				= PlayerPrefs.GetString(StringTable.Get2(1990658555) + _currentChat, string.Empty);
		}
		else
		{
			ReferenceUtil.DestroyAndClear(ref _clanLoginShadow);
			_chatList.transform.parent.gameObject.SetActive(false);
			// The two callbacks open the guild dialog, each with a different start key.
			_clanLoginShadow				= new GuildApplyControl(DialogObject.GetChild(StringTable.Get2(1990713201)), _GoToClanPageFound, _GoToClanPageNotFound);
			UiRefresh.AnchorToParent(_clanLoginShadow.UIObject);
		}
	}

	/// <summary>
	/// Keeps a single selection: the clicked message is marked and every other selected message in
	/// the bound list is cleared. A profile action popup then opens over the row, but only for
	/// messages with lord info that are either not system messages or carry attachments.
	/// </summary>
	private void _ChatListItem_Clicked(HelpRequestItem o_entry)
	{
		ChatLogs message	= o_entry.Data as ChatLogs;
		if (message != null)
		{
			message.IsSelected					= true;
			Mineria.Data.ObservableList<ChatLogs> list = _chatList.Data as Mineria.Data.ObservableList<ChatLogs>;
			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i].IsSelected && object.ReferenceEquals(list[i], message) == false)
				{
					list[i].IsSelected	= false;
				}
			}
		}

		if (message != null && message.LordInfo != null)
		{
			if (message.IsSystemMessage == false || message.GetAttachments().Count > 0)
			{
				// The row's world position becomes a screen point divided by the UI scale, and the
				// popup rect is centred on it. A point of (400, 300) at scale 2 with a 100 by 40
				// row gives a rect at (150, 130), sized 100 by 40.
				Vector3		screenPos	= UICamera.current.camera.WorldToScreenPoint(o_entry.UIObject.transform.position) / StorageHelper.GetUiScale();
				ProfileActionDialog.Create(new Rect(screenPos.x - o_entry.Item.width / 2, screenPos.y - o_entry.Item.height / 2, o_entry.Item.width, o_entry.Item.height), o_entry.Data as ChatLogs, this);
			}
		}
	}

	/// <summary>
	/// Places the tab grid near the top of the host view: y is half the view height minus 58, so a
	/// 1080-high view gives 482.
	/// </summary>
	private void _HandleViewportMoved()
	{
		_island.GetRoot().transform.localPosition			= new Vector3(0f, _host.ViewRect.height / 2f - 58f, 0f);
	}

	/// <summary>
	/// The grid holds only the ChatTabs built in _InitializeDialog, so the tab's own action picks
	/// the channel.
	/// </summary>
	private void _IslandGroup_OnItemSelected(ItemGrid o_sender, ListItem o_item, bool o_toggle)
	{
		ChatTab		tab		= o_item as ChatTab;
		tab.onSelect();
	}


	/// <summary>
	/// Stores the guild channel before the dialog is created, so _InitializeDialog, which reads the
	/// same key, opens on the guild tab.
	/// </summary>
	public static ChatDialog	OpenFullScreen()
	{
		PlayerPrefs.SetInt(StringTable.Get2(1990658323), kGuildChannel);
		GameHost.GUI.Dialog.FullScreenDialog	dlg			= GameHost.GUI.Dialog.FullScreenDialog.ShowRed();
		return (CreateChatDialog(dlg));
	}

	/// <summary>
	/// Creates the dialog under the given host and hands it to that host to show.
	/// </summary>
	public static ChatDialog	CreateChatDialog(Mineria.GUI.IHostingDialog o_hosting)
	{
		ChatDialog			dlg		= Mineria.GUI.UIDialog.CreateDialog<ChatDialog>(o_hosting, StringTable.Get2(1990658296));
		o_hosting.HostDialog(dlg);

		return (dlg);
	}

	private void _Button_OnClick(GameObject o_button)
	{
		_Submit();
	}

	/// <summary>
	/// Runs when the tab grid's viewport moves and snaps the scroll view back into its bounds.
	/// </summary>
	private void _Parent_OnClick(object o_sender, System.EventArgs e_args)
	{
		UIScrollView	scrollView	= DialogObject.GetChild<UIScrollView>(new object[] { StringTable.Get2(1990713157), StringTable.Get2(1990712750) });
		scrollView.ResetPosition();
		scrollView.RestrictWithinBounds(true);
	}

	private void _CrossClicked()
	{
		_ShowChat();
	}

	private void _VIPClicked()
	{
		_ShowGuild();
	}

	private void _GoToClanPageFound()
	{
		GameHost.GUI.Dialog.GuildDialog.Show(_host, (Guild)null, StringTable.Get2(1990658176));
	}

	private void _GoToClanPageNotFound()
	{
		GameHost.GUI.Dialog.GuildDialog.Show(_host, (Guild)null, StringTable.Get2(1990658217));
	}

	private sealed class ChatTab : ListItem
	{
		public Action		onSelect;
	}
}
