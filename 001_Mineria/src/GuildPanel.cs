/*
 * Builds a scrolling list of guild entries in one of two modes, ranking or search, and keeps it
 * filled from server responses. The constructor sizes the list container, picks a click handler
 * for the mode, binds one observable collection as the list's data and starts the first fetch. A
 * property change on the current guild sends the mode's request again. The main-thread response
 * handler refills the collection and toggles the loading sprite and the empty message. Clicking an
 * entry makes it the single selected item and opens a popup over it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Network;
using GameHost.GUI.Dialog;

public sealed partial class GuildPanel : UIControl {
	GuildDialog _dialog;

	VirtualizedListView _guildList;
	UILabel _noContentsMessage;
	UILabel _title;
	UISprite _loading;
	
	GuildPanelMode _listType;
	ObservableList<Player> _guilds;
	
	
	
	public GuildPanel(GameObject rootObject, UIDialog parentDialog, GuildPanelMode type) : base(StringTable.Get2(1990706655), rootObject) {
		_dialog = parentDialog as GuildDialog;
		Player.Current.CurrentGuild.PropertyChanged += this.guildlist_PropertyChanged;
		
		var size = StorageHelper.GetUiSize();
		var listContainer = UIObject.GetChild<UIWidget>(StringTable.Get2(1990699686)); 
		// The container is 580 units narrower than the UI. With a 1920×1080 UI it is 1340 wide,
		// and its y is (1080-128)/2 - 156 = 476 - 156 = 320.
		listContainer.width = (int)(size.x - 580);
		listContainer.transform.localPosition = new Vector3(0, (size.y - 128)/2 - 156, 0);

		_listType = type;
		// The collection is created once and bound as the list's Data. Refreshes clear and refill
		// it rather than replace it, so the binding stays valid.
		_guilds = new ObservableList<Player>();
		
		_guildList = UIObject.GetChild<VirtualizedListView>(StringTable.Get2(1990712750), StringTable.Get2(1990699686));	
		
		// Set the factory
		switch (_listType) {
		// Both modes use the same item factory but different click handlers: ranking opens the
		// guild action dialog and search opens the member popup.
		case GuildPanelMode.Ranking:
			_guildList.Factory = new ListItemFactory6(this.guildItem_clicked);
			break;
		case GuildPanelMode.Search:
			_guildList.Factory = new ListItemFactory6(this.guildItem_clicked_detail);
			break;
		}
		
		// Set the datasource
		_guildList.Data = _guilds;

		_loading = _guildList.GetChild<UISprite>(StringTable.Get2(1990711370));
		_noContentsMessage = _guildList.GetChild<UILabel>(StringTable.Get2(1990705846));
		_title = UIObject.GetChild<UILabel>(StringTable.Get2(1990706685), StringTable.Get2(1990699542));
		
		// Get contents
		this.guildlist_PropertyChanged();
	}
	
	
	/// <summary>
	/// Filters the current guild's change notifications so that only the one property watched by
	/// the active mode causes a refetch.
	/// </summary>
	private void guildlist_PropertyChanged(object target, PropertyChangedEventArgs e) {
		PropertyNameCollection pnc = new PropertyNameCollection(e);
		
		switch (_listType) {
		case GuildPanelMode.Ranking:
			if (pnc.Contains(StringTable.Get2(1990706570))) {
				guildlist_PropertyChanged();
			}
			break;
		case GuildPanelMode.Search:
			if (pnc.Contains(StringTable.Get2(1990706589))) {
				guildlist_PropertyChanged();
			}
			break;
		}
	}


	/// <summary>
	/// Sets the title and sends the mode's request with the player's guild id. SetMainThreadHandler
	/// runs the response handler on the main thread, where the widgets can be changed.
	/// </summary>
	private void guildlist_PropertyChanged() {
		GuildPanelMode type = _listType;
		switch (type) {
		case GuildPanelMode.Ranking:
			_title.text = Localization.Get(StringTable.Get2(1990706595));
			PurchaseRequestHandler grel_request = new PurchaseRequestHandler();
			GuildJoinRequest arg = new GuildJoinRequest();
			arg.GuildId = Player.Current.GuildInfo.GuildID;
			grel_request.Send(arg).SetMainThreadHandler(new RequestBase<GuildJoinRequest,GuildResponse>.ResponseHandler(this.guildlist_PropertyChanged));
			break;
		case GuildPanelMode.Search:
			_title.text = Localization.Get(StringTable.Get2(1990706508));
			MessageHandler906 gsglrequest = new MessageHandler906();
			arg = new GuildJoinRequest();
			arg.GuildId = Player.Current.GuildInfo.GuildID;
			gsglrequest.Send(arg).SetMainThreadHandler(new RequestBase<GuildJoinRequest,GuildResponse>.ResponseHandler(this.searchlist_PropertyChanged));
			break;
		}
	}
	
	
	protected override void _DisposeInternal() {
		// Unsubscribes from the long-lived current-guild object so that later changes no longer
		// call into a disposed panel.
		Player.Current.CurrentGuild.PropertyChanged -= this.guildlist_PropertyChanged;
		ReferenceUtil.DestroyAndClear(ref _guildList);
		
		base._DisposeInternal();
	}
	
	
	private void guildItem_clicked(ListItemEventArgs item) {
		Player guild = item.Data as Player;
		if (guild != null) {
			guild.IsSelected = true;
			// Selection is exclusive: the clicked entry is selected and every other selected entry
			// in the collection is cleared.
			for (int i = 0; i < _guilds.Count; ++i) {
				if (_guilds[i].IsSelected && _guilds[i] != guild) {
					_guilds[i].IsSelected = false;
				}
			}
		}

		// Converts the item's world position to screen pixels and divides by the UI scale to get
		// UI units. It then builds a rect of the item's size centred there: centre (400,300) with
		// a 200×80 item gives Rect(300,260,200,80).
		Vector3 temp = UICamera.current.camera.WorldToScreenPoint(item.UIObject.transform.position) / StorageHelper.GetUiScale();
		GuildActionDialog.Show(new Rect(temp.x - item.Item.width/2, temp.y - item.Item.height/2, item.Item.width, item.Item.height), item.Data as Player, _dialog);
	}
	
	
	private void guildItem_clicked_detail(ListItemEventArgs item) {
		Player guild = item.Data as Player;
		if (guild != null) {
			guild.IsSelected = true;
			for (int i = 0; i < _guilds.Count; ++i) {
				if (_guilds[i].IsSelected && _guilds[i] != guild) {
					_guilds[i].IsSelected = false;
				}
			}
		}

		// Uses the same centred-rect calculation as the ranking handler, but opens the member
		// popup instead.
		Vector3 temp = UICamera.current.camera.WorldToScreenPoint(item.UIObject.transform.position) / StorageHelper.GetUiScale();
		MemberPopup.Show(new Rect(temp.x - item.Item.width/2, temp.y - item.Item.height/2, item.Item.width, item.Item.height), item.Data as Player, _dialog);
    }
	

	private void guildlist_PropertyChanged (Player[] guilds) {
		// A response can arrive after disposal, so the disposed check keeps it from touching
		// destroyed widgets.
		if (!_isDisposed) {
			_loading.gameObject.SetActive(false);
			_guilds.Clear();
			_guilds.AddRange(guilds);
			// An empty result shows a message chosen by mode. Otherwise the message is hidden.
			if (guilds.Length == 0) {
                _noContentsMessage.gameObject.SetActive(true);
				switch (_listType) {
				case GuildPanelMode.Ranking:
					_noContentsMessage.text = Localization.Get(StringTable.Get2(1990706538));
					break;
				case GuildPanelMode.Search:
					_noContentsMessage.text = Localization.Get(StringTable.Get2(1990706549));
					break;
				}
			} else {
                _noContentsMessage.gameObject.SetActive(false);
            }
		}
	}


	private void guildlist_PropertyChanged(GuildResponse response, Message request) {
		// A failed response is ignored, so the loading sprite and the earlier contents stay as
		// they were.
		if (BaseResponse.SUCCESS(response)) {
			guildlist_PropertyChanged(response.guilds);
		}
	}


	private void searchlist_PropertyChanged(GuildResponse response, Message request) {
		if (BaseResponse.SUCCESS(response)) {
			guildlist_PropertyChanged(response.guilds);
		}
	}
}
