/*
 * Shows a popup of details for one map cell by stacking item widgets inside a content area, and
 * recomputes that stack whenever the cell raises PropertyChanged. ShowDetails always calls
 * ClearWidgets first, which unregisters from UpdateManager, destroys the old items and nulls the
 * cached sliders and labels. It then adds items for army march, cell type, ownership and temple
 * state, in that order, and stacks them top to bottom. Items that show a running timer cache their
 * sliders and labels and register the dialog with UpdateManager, so OnUpdate can refresh those
 * values without rebuilding. The file also declares two request types and one response type.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using Mineria.Network;
using Mineria.GUI;
using Mineria.Utils;

using SH.Model;
using SH.Scene;

using UnityEngine;

public sealed partial class MapCellDialog : UIDialog, IUpdatable {
	#region Variables

	/// <summary>
	/// These sliders and labels are set only by the Create*Item method whose prefab contains them,
	/// and ClearWidgets nulls them again. UpdateResourceState checks each one for null.
	/// UpdateArmyState and UpdateTempleState use theirs directly, so they depend on
	/// CreateMarchingItem, CreateProtectionItem or CreateContestItem having run first.
	/// </summary>
	private UISlider _capacitySlider;
	private UISlider _progressSlider;
	private UISlider _loadSlider;
	private UILabel _capacityLabel;
	private UILabel _progressLabel;
	private UILabel _resourceLabel;
	private UILabel _nextGainLabel;
	private UILabel _eventLabel;
	private UILabel _loadLabel;
	/// <summary>
	/// Subscribed in _InitializeDialog and unsubscribed in _DestroyDialog. Every other method reads
	/// it at call time, so the dialog always reflects the cell's current state.
	/// </summary>
	private MapCell _cell;
	private UISprite _contentArea;
	/// <summary>
	/// Holds the items in the order they are created, which is also their display order from top to
	/// bottom. ShowDetails lays them out in this order and ClearWidgets destroys them.
	/// </summary>
	private List<UIWidget> _widgets;

	#endregion

	#region Constructors

	public MapCellDialog() {
	}

	#endregion

	#region Methods

	/// <summary>
	/// UpdateManager calls this while the dialog is registered. Only one refresh runs per call, in
	/// this priority: marching army, then temple, then owned resource. If none of these applies,
	/// the whole dialog is rebuilt. That rebuild goes through ClearWidgets, so the dialog stays
	/// registered only if one of the newly created items registers it again.
	/// </summary>
	public void OnUpdate() {
		// After disposal, _cell and the cached widgets must not be touched, so the call does
		// nothing.
		if (IsDisposed) {
			return;
		}

		if (_cell.Army != null && _cell.Army.IsMarching) {
			UpdateArmyState();
		} else if (_cell.IsTempleContested || _cell.IsTempleProtected) {
			UpdateTempleState();
		} else if (_cell.HasOwner && _cell.Resource != null) {
			UpdateResourceState();
		} else {
			ShowDetails();
		}
	}

	#endregion

	#region Static Methods

	/// <summary>
	/// Forwards the cell and layer, which are the two values _InitializeDialog takes.
	/// </summary>
	public static MapCellDialog Show(MapCell cell, int lightDismissLayer) {
		return CreateDialog<MapCellDialog>(DialogRoot.kiu(), "Prefabs/MapCell", cell, lightDismissLayer);
	}

	#endregion

	#region Implementation of UIDialog

	/// <summary>
	/// The handler is removed before clearing, so a late property change cannot rebuild items on a
	/// dialog that is being torn down.
	/// </summary>
	protected override void _DestroyDialog() {
		_cell.PropertyChanged -= ShowDetails;
		ClearWidgets();

		base._DestroyDialog();
	}

	/// <summary>
	/// The base dialog modes are set first. _contentArea and _widgets must exist before ShowDetails
	/// runs, because it clears the list and adds children to the content area.
	/// </summary>
	protected void _InitializeDialog(MapCell cell, int lightDismissLayer) {
		_animation = AnimationType.None;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_lightDismissLayer = lightDismissLayer;

		_contentArea = DialogObject.GetChild<UISprite>("_ContentArea");
		_widgets = new List<UIWidget>();

		_cell = cell;
		// Any change to any property of the cell triggers a full rebuild.
		_cell.PropertyChanged += ShowDetails;

		ShowDetails();
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Adapts the event signature. The sender and the property name are ignored, so every change
	/// rebuilds everything.
	/// </summary>
	private void ShowDetails(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		ShowDetails();
	}

	private void ShowDetails() {
		ClearWidgets();

		// Title is always displayed
		_contentArea.GetChild<UILabel>("_Title").text = _cell.Name;
		// This is the default panel sprite. It is switched to the primary sprite for loot cells,
		// for city centers that are unowned or owned by another faction, and for temple-area cells
		// not owned by a guild member.
		_contentArea.spriteName = "ss2_panel_naked";

		// Only display when marching
		if (_cell.Army != null && _cell.Army.IsMarching) {
			_widgets.Add(CreateMarchingItem());
		}

		// Cell type items
		switch (_cell.Type) {
		// Each mine type adds its own resource item and then calls RenderResource to show the
		// location button. Of the remaining types, only the loot types add an item in this switch.
		case MapCell.Land.GoldMine:
			_widgets.Add(CreateResourceItem());
			RenderResource();
			break;
		case MapCell.Land.CrystalMine:
			_widgets.Add(CreateCrystalItem());
			RenderResource();
			break;
		case MapCell.Land.MithrilMine:
			_widgets.Add(CreateMithrilItem());
			RenderResource();
			break;
		case MapCell.Land.Monument:
		case MapCell.Land.Relic:
		case MapCell.Land.Pyramids:
			_widgets.Add(CreateLootItem());
			_contentArea.spriteName = "ss2_panel_primary";
			break;
		}

		// Ownership items and zone details
		if (_cell.Lord != null) {
			if (_cell.Type == MapCell.Land.CityCenter) {
				_widgets.Add(CreateCityLordItem());
			} else {
				_widgets.Add(CreateOwnedLordItem());
			}
		} else if (_cell.Type == MapCell.Land.Capital) {
			_widgets.Add(CreateLordItem());
		} else {
			_widgets.Add(CreateLocationItem());
		}

		// Temple Items
		if (_cell.Type == MapCell.Land.CityCenter) {
			if (_cell.IsTempleContested) {
				_widgets.Add(CreateContestItem());
			} else if (_cell.IsTempleProtected) {
				_widgets.Add(CreateProtectionItem());
			} else {
				_widgets.Add(CreateDuelingGroundItem());
			}

			if (!_cell.HasOwner || _cell.IsOwnedByOtherFaction(Player.Current)) {
				_contentArea.spriteName = "ss2_panel_primary";
			}
		} else if (_cell.IsInsideTempleArea) {
			if (!_cell.IsOwnedByGuildMember(Player.Current)) {
				_contentArea.spriteName = "ss2_panel_primary";
			}

			// An unowned plot inside a temple area gets the section title and a section history
			// item instead of a plain cell title.
			if (_cell.Type == MapCell.Land.Plot && !_cell.HasOwner) {
				_contentArea.GetChild<UILabel>("_Title").text = Localization.Get("MapCell Section");
				_widgets.Add(CreateSectionItem());
			}
		}

		// Set Size and Position
		_contentArea.height = 140;
		int yPos = -100;
		for (int i = 0; i < _widgets.Count; i++) {
			// Get position, fix height
			Vector3 pos = _widgets[i].transform.localPosition;
			pos.y = yPos;
			_widgets[i].transform.localPosition = pos;
			yPos -= _widgets[i].height;

			// Resize _contentArea
			_contentArea.height += _widgets[i].height;
		}
		// The dialog's y position is -uiHeight/2 + 220 + panel height. For example, with a UI
		// height of 1080 and a panel height of 340, y = -540 + 220 + 340 = 20.
		DialogObject.transform.localPosition = new Vector3(0.0f, StorageHelper.GetUiSize().y / -2.0f + 220.0f + _contentArea.height, DialogObject.transform.localPosition.z);
	}

	/// <summary>
	/// Only the mine branches call this. It activates the location button in the content area and
	/// wires its click handler.
	/// </summary>
	private void RenderResource() {
		GameObject locationButton = _contentArea.GetChild(StringTable.Get2(1990662994));
		locationButton.SetActive(true);
		locationButton.GetEventListener().onClick = OnLocationClick;
	}

	/// <summary>
	/// Only shows a message built from the cell name and a localized text. Nothing is sent from
	/// here.
	/// </summary>
	private void OnLocationClick(GameObject sender) {
		MessageDialog2.CreateMessage(_cell.Name, Localization.Get("LOCATION_Posted"));
	}

	/// <summary>
	/// The army is re-read at click time, because the cell may have lost it since the button was
	/// built.
	/// </summary>
	private void OnArmyClick(GameObject sender) {
		if (_cell.Army != null) {
			MainScene.SendArmyToCoords(_cell.Army.Target.Continent, new Vector2(_cell.Army.Target.X, _cell.Army.Target.Y));
		}
	}

	/// <summary>
	/// Unregistering happens first so that OnUpdate no longer runs against fields that are about to
	/// be nulled. Resetting the references afterwards means a later refresh cannot write into
	/// destroyed widgets.
	/// </summary>
	private void ClearWidgets() {
		UpdateManager.UnregisterCallback(this);

		for (int i = 0; i < _widgets.Count; i++) {
			UnityEngine.Object.Destroy(_widgets[i].gameObject);
		}
		_widgets.Clear();

		_capacitySlider = null;
		_capacityLabel = null;
		_eventLabel = null;
		_resourceLabel = null;
		_loadSlider = null;
		_nextGainLabel = null;
		_progressLabel = null;
		_progressSlider = null;
		_loadLabel = null;
	}

	//
	// UI Items
	//
	private UIWidget CreateMarchingItem() {
		// The player's own army gets the local prefab with a coordinate button that sends the army
		// to its target. Any other army gets the foreign prefab, which has no button.
		GameObject battleResults = null;
		if (_cell.Army.IsOwnedBy(Player.Current)) {
			battleResults = ReferenceUtil.AddChildComponent("Prefabs/BattleEvent_Local", _contentArea.gameObject);

			battleResults.GetChild<UILabel>("ReplayButton", StringTable.Get2(1990719520)).text = "(" + _cell.Army.Target.Coords + ")";
			// The delegate only forwards the click, so OnArmyClick decides at click time whether
			// there is still an army.
			battleResults.GetEventListener("ReplayButton").onClick = delegate(GameObject sender) {
				OnArmyClick(sender);
			};
		} else {
			battleResults = ReferenceUtil.AddChildComponent("Prefabs/BattleEvent_Foreign", _contentArea.gameObject);
		}

		_progressSlider = battleResults.GetChild<UISlider>("Progress");
		_progressLabel = _progressSlider.GetChild<UILabel>(StringTable.Get2(1990711633));

		// The item is filled once immediately, so it shows correct values before the first update
		// tick. Registering then keeps the countdown running.
		UpdateArmyState();
		UpdateManager.RegisterCallback(this);

		return battleResults.GetComponent<UIWidget>();
	}

	// Guild Info
	UIWidget CreateLordItem() {
		// Used for a capital with no lord. If the fgd fields pass all the checks below, the item
		// shows the guild, the kingdom and the faction. Otherwise those rows are hidden and the
		// remaining rows move up. Either way the widget height is reduced, because ShowDetails
		// stacks items by their height.
		GameObject lord = ReferenceUtil.AddChildComponent("Prefabs/MapCellDetailsLordGuild", _contentArea.gameObject);
		UIWidget widget = lord.GetComponent<UIWidget>();

		Continent city = ContinentRegistry.Current.igr(_cell.CityID);

		// Every one of these must hold: fgd is present, ceb is not -1 and equals cec, cee is
		// non-null, and cef is non-empty.
		if (city.fgd != null && city.fgd.ceb != -1 && city.fgd.ceb == city.fgd.cec && city.fgd.cee != null && !string.IsNullOrEmpty(city.fgd.cef)) {
			lord.GetChild(StringTable.Get2(1990664546)).SetActive(false);

			lord.GetChild<UILabel>("LordInfo", "LordName", "Kingdom").text = string.Format(StringTable.Get2(1990718763), city.fgd.cee.GuildShortCode, city.fgd.cef);
			lord.GetChild<UISprite>(StringTable.Get2(1990707987)).spriteName = Player.ief(city.fgd.ceb);
			lord.GetChild<UILabel>(StringTable.Get2(1990707987), StringTable.Get2(1990711622)).text = Player.ieg(city.fgd.ceb);

			UILabel guildName = lord.GetChild<UILabel>(StringTable.Get2(1990718266), StringTable.Get2(1990711622));
			guildName.text = city.fgd.cee.GuildName;
			guildName.color = Color.white;

			DualLayerPrefabView guildCoA = new DualLayerPrefabView(lord.GetChild(StringTable.Get2(1990718266)));
			guildCoA.SetStyle(BadgeStyle.Unpack(city.fgd.cee.CoA));

			// The duration shown is the server time from jxi minus city.fge.cgv.
			lord.GetChild<UILabel>(StringTable.Get2(1990718262), StringTable.Get2(1990711622)).text = TimeFormatter.FormatDuration(ServerClock.jxi() - city.fge.cgv);
			widget.height -= 64;
		} else {
			lord.GetChild("LordInfo").SetActive(false);
			lord.GetChild(StringTable.Get2(1990718266)).SetActive(false);
			lord.GetChild(StringTable.Get2(1990707987)).SetActive(false);

			// The two rows that stay visible take over the positions of the rows hidden above
			// them. This is why the height shrinks by 192 here rather than by 64.
			lord.GetChild(StringTable.Get2(1990664546)).transform.localPosition = lord.GetChild("LordInfo").transform.localPosition;
			lord.GetChild(StringTable.Get2(1990718262)).transform.localPosition = lord.GetChild(StringTable.Get2(1990718266)).transform.localPosition;

			lord.GetChild<UILabel>(StringTable.Get2(1990718262), StringTable.Get2(1990711622)).text = TimeFormatter.FormatDuration(ServerClock.jxi() - city.fge.cgv);
			widget.height -= 192;
		}

		return lord.GetComponent<UIWidget>();
	}

	/// <summary>
	/// With no army, a simple prefab shows only the resource count. With an army, a larger prefab
	/// adds capacity and load bars, whose parts are cached for UpdateResourceState. The mithril and
	/// gold items follow the same structure and differ only in sprites and prefabs.
	/// </summary>
	UIWidget CreateCrystalItem() {
		GameObject cell = null;
		if (_cell.Army == null) {
			cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990664246), _contentArea.gameObject);
			cell.GetChild<UISprite>(StringTable.Get2(1990665175), StringTable.Get2(1990712304)).spriteName = StringTable.Get2(1990715486);
		} else {
			cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990665191), _contentArea.gameObject);
			cell.GetChild<UISprite>(StringTable.Get2(1990665175), StringTable.Get2(1990712304)).spriteName = StringTable.Get2(1990715486);
			cell.GetChild<UIPrefabLoader>(StringTable.Get2(1990665119)).Prefab = StringTable.Get2(1990665133);
			cell.GetChild<UISprite>(StringTable.Get2(1990665119), StringTable.Get2(1990711379)).spriteName = StringTable.Get2(1990714386);
			cell.GetChild<UISprite>(StringTable.Get2(1990665035), StringTable.Get2(1990711379)).spriteName = StringTable.Get2(1990714386);

			_loadLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665035), StringTable.Get2(1990711633));
			_loadSlider = cell.GetChild<UISlider>(StringTable.Get2(1990665035));

			_capacityLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665119), StringTable.Get2(1990711633));
			_nextGainLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665119), "NextGain");
			_capacitySlider = cell.GetChild<UISlider>(StringTable.Get2(1990665119));
		}
		// Both prefab variants have this label, so it is looked up after the branch.
		_resourceLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665175), StringTable.Get2(1990711633));

		UpdateResourceState();
		// Only owned cells tick over time. An unowned cell shows its values once.
		if (_cell.HasOwner) {
			UpdateManager.RegisterCallback(this);
		}

		return cell.GetComponent<UIWidget>();
	}
	/// <summary>
	/// Same structure as the crystal item, with a different resource icon, timer prefab and green
	/// fill sprites.
	/// </summary>
	UIWidget CreateMithrilItem() {
		GameObject cell = null;
		if (_cell.Army == null) {
			cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990664246), _contentArea.gameObject);
			cell.GetChild<UISprite>(StringTable.Get2(1990665175), StringTable.Get2(1990712304)).spriteName = StringTable.Get2(1990715495);
		} else {
			cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990665191), _contentArea.gameObject);
			cell.GetChild<UISprite>(StringTable.Get2(1990665175), StringTable.Get2(1990712304)).spriteName = StringTable.Get2(1990715495);
			cell.GetChild<UIPrefabLoader>(StringTable.Get2(1990665119)).Prefab = StringTable.Get2(1990665030);
			cell.GetChild<UISprite>(StringTable.Get2(1990665119), StringTable.Get2(1990711379)).spriteName = "ss2_progress_fill_green";
			cell.GetChild<UISprite>(StringTable.Get2(1990665035), StringTable.Get2(1990711379)).spriteName = "ss2_progress_fill_green";

			_loadLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665035), StringTable.Get2(1990711633));
			_loadSlider = cell.GetChild<UISlider>(StringTable.Get2(1990665035));

			_capacityLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665119), StringTable.Get2(1990711633));
			_nextGainLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665119), "NextGain");
			_capacitySlider = cell.GetChild<UISlider>(StringTable.Get2(1990665119));
		}
		_resourceLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665175), StringTable.Get2(1990711633));

		UpdateResourceState();
		if (_cell.HasOwner) {
			UpdateManager.RegisterCallback(this);
		}

		return cell.GetComponent<UIWidget>();
	}
	/// <summary>
	/// Same structure as the crystal item. The gold variant also moves the timer icon by (24, 10)
	/// and sizes it to 120 by 120.
	/// </summary>
	UIWidget CreateResourceItem() {
		GameObject cell = null;
		if (_cell.Army == null) {
			cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990664246), _contentArea.gameObject);
			cell.GetChild<UISprite>(StringTable.Get2(1990665175), StringTable.Get2(1990712304)).spriteName = StringTable.Get2(1990715392);
		} else {
			cell = ReferenceUtil.AddChildComponent(StringTable.Get2(1990665191), _contentArea.gameObject);
			cell.GetChild<UISprite>(StringTable.Get2(1990665175), StringTable.Get2(1990712304)).spriteName = StringTable.Get2(1990715392);

			UIPrefabLoader timerIcon = cell.GetChild<UIPrefabLoader>(StringTable.Get2(1990665119));
			timerIcon.Offset.x = 24f;
			timerIcon.Offset.y = 10f;
			timerIcon.Width = timerIcon.Height = 120;
			timerIcon.Prefab = StringTable.Get2(1990665057);

			cell.GetChild<UISprite>(StringTable.Get2(1990665119), StringTable.Get2(1990711379)).spriteName = StringTable.Get2(1990715329);
			cell.GetChild<UISprite>(StringTable.Get2(1990665035), StringTable.Get2(1990711379)).spriteName = StringTable.Get2(1990715329);

			_loadLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665035), StringTable.Get2(1990711633));
			_loadSlider = cell.GetChild<UISlider>(StringTable.Get2(1990665035));

			_capacityLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665119), StringTable.Get2(1990711633));
			_nextGainLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665119), "NextGain");
			_capacitySlider = cell.GetChild<UISlider>(StringTable.Get2(1990665119));
		}
		_resourceLabel = cell.GetChild<UILabel>(StringTable.Get2(1990665175), StringTable.Get2(1990711633));

		UpdateResourceState();
		if (_cell.HasOwner) {
			UpdateManager.RegisterCallback(this);
		}

		return cell.GetComponent<UIWidget>();
	}

	/// <summary>
	/// The text is built from the cell's info name, the value klr returns for the level, and the
	/// fort title for that level.
	/// </summary>
	UIWidget CreateDuelingGroundItem() {
		return CreateHistoryItem(string.Format(Localization.Get("MapCell DuelingGround History"),
			_cell.Info.Name,
			ContinentRegistry.klr(_cell.Level),
			ContinentRegistry.GetFortTitle(_cell.Level)
		));
	}

	UIWidget CreateSectionItem() {
		return CreateHistoryItem(TimeFormatter.FormatLocalized("MapCell SeizedTemple History", new object[] { _cell.SectionTempleInfo.Name }));
	}

	/// <summary>
	/// The height is the printed text height plus 72, so wrapped text still fits when ShowDetails
	/// stacks the items. For example, text printed 84 pixels tall gives a widget height of 156.
	/// </summary>
	UIWidget CreateHistoryItem(string historyString) {
		GameObject history = ReferenceUtil.AddChildComponent("Prefabs/MapCellDetailsTemple", _contentArea.gameObject);

		UILabel historyLabel = history.GetChild<UILabel>(StringTable.Get2(1990716326));
		historyLabel.text = historyString;

		UIWidget widget = history.GetComponent<UIWidget>();
		widget.height = (int)historyLabel.printedSize.y + 72;
		return history.GetComponent<UIWidget>();
	}

	UIWidget CreateProtectionItem() {
		// The event and progress widgets are cached for UpdateTempleState, which fills them once
		// now and then on every update tick.
		GameObject history = ReferenceUtil.AddChildComponent("Prefabs/MapCellDetailsSeiseTemple", _contentArea.gameObject);

		_eventLabel = history.GetChild<UILabel>(StringTable.Get2(1990664283), StringTable.Get2(1990699542));
		_progressSlider = history.GetChild<UISlider>("Progress");
		_progressLabel = _progressSlider.GetChild<UILabel>(StringTable.Get2(1990711633));

		UpdateTempleState();
		UpdateManager.RegisterCallback(this);

		return history.GetComponent<UIWidget>();
	}

	UIWidget CreateContestItem() {
		GameObject history = ReferenceUtil.AddChildComponent("Prefabs/MapCellDetailsContestTemple", _contentArea.gameObject);

		_eventLabel = history.GetChild<UILabel>(StringTable.Get2(1990664283), StringTable.Get2(1990699542));
		_progressSlider = history.GetChild<UISlider>("Progress");
		_progressLabel = _progressSlider.GetChild<UILabel>(StringTable.Get2(1990711633));

		history.GetChild<UILabel>(StringTable.Get2(1990664283), StringTable.Get2(1990716326)).text = string.Format(Localization.Get("MapCell ContestedTemple History"), _cell.Info.Name);

		// An owner faction of -1 uses a fixed faction prefab path. Any other value uses the prefab
		// that Player.iei returns for that faction.
		if (_cell.OwnerFaction == -1) {
			history.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = "Data/Factions/Vainqueurization";
		} else {
			history.GetComponent<Mineria.GUI.UIPrefabLoader>().Prefab = Player.iei(_cell.OwnerFaction);
		}

		UpdateTempleState();
		UpdateManager.RegisterCallback(this);

		return history.GetComponent<UIWidget>();
	}

	UIWidget CreateLocationItem() {
		GameObject widget;

		// The context keeps the faction read below, so the symbol's click handler shows that
		// faction's name.
		FactionContext context = new FactionContext();

		widget = ReferenceUtil.AddChildComponent("Prefabs/MapCellDetailsZone", _contentArea.gameObject);
		widget.GetChild<UILabel>("Continent", StringTable.Get2(1990711622)).text = _cell.Continent.KingdomNameWithID;
		widget.GetChild<UILabel>(StringTable.Get2(1990719520), StringTable.Get2(1990711622)).text = _cell.Coords;
		context.Faction = _cell.OwnerFaction;
		widget.GetChild<UISprite>("Relationship").spriteName = Player.ieh(context.Faction);
		widget.GetChild<UILabel>("Relationship", StringTable.Get2(1990711622)).text = String.Format("Zone {0}", _cell.Zone);
		widget.GetChild<UISprite>("_Relationship").spriteName = Player.ief(context.Faction);
		widget.GetChild<UIPrefabLoader>("FactionSymbol").Prefab = Player.iei(context.Faction);
		widget.GetEventListener("FactionSymbol").onClick = context.OnSymbolClick;

		// The homeland suffix appears only when the cell is inside a homeland and the owner
		// faction is the current player's own faction.
		if (_cell.IsInsideHomeland && context.Faction == Player.Current.Faction) {
			widget.GetChild<UILabel>("_Relationship", StringTable.Get2(1990711622)).text = String.Format("{0} ({1})", Player.ieg(context.Faction), Localization.Get("MapCell IsHomeland"));
		} else {
			widget.GetChild<UILabel>("_Relationship", StringTable.Get2(1990711622)).text = Player.ieg(context.Faction);
		}

		return widget.GetComponent<UIWidget>();
	}

	UIWidget CreateOwnedLordItem() {
		// The context keeps the panel and this dialog, so the asynchronous response can refill the
		// same panel later.
		LordPanelContext context = new LordPanelContext();
		context.owner = this;
		context.panel = ReferenceUtil.AddChildComponent(StringTable.Get2(1990664957), _contentArea.gameObject);

		// Setup common details
		SetupLordDetails(context.panel, _cell.Lord);

		context.panel.GetEventListener("FactionSymbol").onClick = context.OnSymbolClick;

		// For a village whose lord is not yet cached, outside the tutorial, a progress indicator
		// is shown and a request is sent with the continent's ffu, the cell coordinates and the
		// lord. Once a load succeeds the lord is marked cached, so later rebuilds skip the
		// request.
		if (_cell.Type == MapCell.Land.Village && _cell.Lord != null && !_cell.Lord.IsCached && !_cell.Continent.IsTutorial) {
			_contentArea.GetChild("Progress").SetActive(true);

			rq request = new rq();
			ChannelRequestType requestData = new ChannelRequestType();
			requestData.gyj = _cell.Continent.ffu;
			requestData.gyk = _cell.X;
			requestData.gyl = _cell.Y;
			requestData.gyn = _cell.Lord;
			// The handler runs on the main thread, which is required because it modifies Unity
			// widgets.
			request.Send(requestData).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(context.OnLordLoaded));
		}

		return context.panel.GetComponent<UIWidget>();
	}

	UIWidget CreateCityLordItem() {
		// Uses the common lord details and adds the relationship sprite and a zone label. It does
		// not add a click handler for the faction symbol.
		GameObject widget = ReferenceUtil.AddChildComponent(StringTable.Get2(1990664859), _contentArea.gameObject);

		// Setup common details
		SetupLordDetails(widget, _cell.Lord);

		int faction = _cell.OwnerFaction;
		widget.GetChild<UISprite>("Relationship").spriteName = Player.ieh(faction);
		widget.GetChild<UILabel>("Relationship", StringTable.Get2(1990711622)).text = String.Format("Zone {0}", _cell.Zone);

		return widget.GetComponent<UIWidget>();
	}

	/// <summary>
	/// Sets up the lord details.
	/// </summary>
	/// <param name="widget">Widget.</param>
	/// <param name="lord">Lord.</param>
	private void SetupLordDetails(GameObject widget, LordInfo lord) {
		// Called by the owned and city lord items, and again by OnLordLoaded to refill a panel in
		// place. Several children are checked for null because not every panel prefab contains
		// them.
		LordContext context = new LordContext();
		context.lord = lord;

		// Lord Information
		AttachmentView lordItem = new AttachmentView(widget.GetChild("LordInfo", "LordName"));
		lordItem.ijf(context.lord);

		// For a city center, the localized title is disabled so the text built from klr of the
		// level is not overwritten.
		if (_cell.Type == MapCell.Land.CityCenter) {
			widget.GetChild<UILocalize>("LordInfo", "_Title").enabled = false;
			widget.GetChild<UILabel>("LordInfo", "_Title").text = ContinentRegistry.klr(_cell.Level) + "th province";
		}

		UIPrefabLoader prefabLoader = widget.GetChild<UIPrefabLoader>("FactionSymbol");
		if (prefabLoader != null) {
			// The faction icon is set in every case except a contested city center.
			if (_cell.Type != MapCell.Land.CityCenter || !_cell.IsTempleContested) {
				prefabLoader.Prefab = context.lord.FactionIcon;
			}
		}

		UILabel locale = widget.GetChild<UILabel>("Continent", StringTable.Get2(1990711622));
		if (locale != null) {
			locale.text = context.lord.Continent.KingdomNameWithID;
		}

		widget.GetChild<UISprite>("_Relationship").spriteName = context.lord.FactionSymbol;
		widget.GetChild<UILabel>("_Relationship", StringTable.Get2(1990711622)).text = context.lord.FactionName;

		widget.GetChild("LordInfo").GetEventListener().onClick = context.OnLordClick;

		UILabel lordName = widget.GetChild<UILabel>("LordInfo", "LordName", "Kingdom");
		// Wraps whatever text the Kingdom label holds at this point in parentheses.
		lordName.text = "(" + lordName.text + ")";

		if (context.lord.GuildInfo != null) {
			UILabel guildName = widget.GetChild<UILabel>(StringTable.Get2(1990718266), StringTable.Get2(1990711622));
			guildName.text = context.lord.GuildInfo.GuildName;
			guildName.color = Color.white;

			DualLayerPrefabView guildCoA = new DualLayerPrefabView(widget.GetChild(StringTable.Get2(1990718266)));
			guildCoA.SetStyle(BadgeStyle.Unpack(context.lord.GuildInfo.CoA));
		} else {
			UILabel guildName = widget.GetChild<UILabel>(StringTable.Get2(1990718266), StringTable.Get2(1990711622));
			guildName.text = Localization.Get("MapCell No Guild");
			// With no guild, the label uses the RGB of DialogRoot.hpd() at 60% alpha.
			guildName.color = new Color(DialogRoot.hpd().r, DialogRoot.hpd().g, DialogRoot.hpd().b, 0.6f);
		}

		UILabel power = widget.GetChild<UILabel>("_PowerRanking", StringTable.Get2(1990711622));
		if (power != null) {
			power.text = TimeFormatter.FormatLocalized("Power {0}", new object[] { Player.kks(context.lord.Power) });
		}

		UILabel honor = widget.GetChild<UILabel>("_Honor", StringTable.Get2(1990711622));
		if (honor != null) {
			honor.text = context.lord.Honor.ToString("N0");
		}
	}

	UIWidget CreateLootItem() {
		GameObject widget = ReferenceUtil.AddChildComponent("Prefabs/MapCellDetailsMonument", _contentArea.gameObject);

		// A missing Loot counts as 0. The "#,#" pattern adds thousands separators, so 12345 prints
		// as 12,345, and a zero prints as an empty string.
		widget.GetChild<UILabel>("Crystal", StringTable.Get2(1990711633)).text = String.Format("{0:#,#}", (_cell.Loot == null ? 0 : _cell.Loot.Crystal));
		widget.GetChild<UILabel>("Mithril", StringTable.Get2(1990711633)).text = String.Format("{0:#,#}", (_cell.Loot == null ? 0 : _cell.Loot.Mithril));
		widget.GetChild<UILabel>("Gold", StringTable.Get2(1990711633)).text = String.Format("{0:#,#}", (_cell.Loot == null ? 0 : _cell.Loot.Gold));

		return widget.GetComponent<UIWidget>();
	}

	void UpdateArmyState() {
		// The progress is the elapsed time rounded up, divided by the total time. For example,
		// 29.2 seconds elapsed out of 120 gives 30 / 120 = 0.25.
		_progressLabel.text = String.Format(Localization.Get("MapCell Arrives In"), TimeFormatter.FormatSeconds(_cell.Army.RemainingTime));
		_progressSlider.value = Mathf.Ceil(_cell.Army.ElapsedTime) / _cell.Army.TotalTime;
	}

	void UpdateResourceState() {
		// When the capacity widgets exist, storage is the amount accumulated since the last
		// harvest, and the capacity bar is storage divided by capacity (with a floor of 1). The
		// time to full is capacity × 3600 / production minus the seconds since the last harvest.
		// For example, a capacity of 1000 at 500 per hour, harvested 1800 seconds ago, leaves 7200
		// - 1800 = 5400 seconds.
		long storage = 0;

		if (_capacitySlider != null && _capacityLabel != null && _nextGainLabel != null && _cell.Resource != null && _cell.Army != null) {
			storage = (long)(_cell.Resource.CalculateAccumulatedResource());

			_capacityLabel.text = String.Format("{0:#,#}", storage);
			_capacitySlider.value = (float)storage / Math.Max(1L, _cell.Resource.HarvestCapacity);

			float seconds = 0f;
			if (_cell.Resource.Production > 0) {
				seconds = (float)(_cell.Resource.HarvestCapacity * 3600f
					/ _cell.Resource.Production - (ServerClock.jxi() - _cell.Resource.LastHarvest).TotalSeconds);
			}
			// A non-positive time, including zero production, shows an empty label instead of a
			// countdown.
			_nextGainLabel.text = seconds > 0 ? TimeFormatter.FormatSeconds(seconds) : String.Empty;
		}

		if (_resourceLabel != null) {
			// The label shows the inventory minus the accumulated storage. Storage stays 0 when
			// the capacity widgets are absent.
			_resourceLabel.text = String.Format("{0:#,#}", (_cell.Resource == null ? 0 : _cell.Resource.Inventory - storage));
		}

		long load = 0;
		float csat = 0f;

		if (_loadLabel != null && _loadSlider != null && _cell.Army != null && _cell.Resource != null) {
			// In the army's load based on the type of resource
			switch (_cell.Type) {
			case MapCell.Land.CrystalMine:
				load = _cell.Army.Crystal;
				break;
			case MapCell.Land.MithrilMine:
				load = _cell.Army.Mithril;
				break;
			case MapCell.Land.GoldMine:
				load = _cell.Army.Gold;
				break;
			}

			// By default the bar's maximum is Resource.Capacity divided by GameConfig.Current.ddo.
			// For the current player's own army it is replaced by that army's gold or resource
			// load. The load amount itself is shown only to the army's owner.
			csat = _cell.Resource.Capacity / GameConfig.Current.ddo;
			if (_cell.Army.IsOwnedBy(Player.Current)) {
				if (_cell.Type == MapCell.Land.GoldMine) {
					csat = _cell.Army.GetArmyGoldLoad(Player.Current);
				} else {
					csat = _cell.Army.GetArmyResourceLoad(Player.Current);
				}
			}

			_loadSlider.value = load / csat;
			_loadLabel.text = (!_cell.Army.IsOwnedBy(Player.Current)) ? String.Empty : String.Format("{0:#,#}", load);
		}
	}

	/// <summary>
	/// In the contested state, the seconds since LastOwned (never negative) drive a red bar while
	/// they stay under ContestPeriod. For example, with a period of 3600 and 900 seconds elapsed,
	/// the label shows 2700 seconds and the bar is at 0.25. Once the period is over, nothing here
	/// changes the widgets.
	/// </summary>
	void UpdateTempleState() {
		if (_cell.IsTempleContested) {
			// Update the temple here!
			long time = (long)Math.Max(0d, (ServerClock.jxi() - _cell.LastOwned).TotalSeconds);
			if (time < _cell.ContestPeriod) {
				_eventLabel.text = String.Format(Localization.Get("MapCell ContestedTemple Message"), _cell.Info.Name);
				_progressLabel.text = TimeFormatter.FormatSeconds((float)(_cell.ContestPeriod - time));
				_progressSlider.value = (float)(time) / (float)(_cell.ContestPeriod);
				(_progressSlider.foregroundWidget as UISprite).spriteName = "ss2_progress_fill_red";
			}
		} else if (_cell.IsTempleProtected) {
			// Update the protected message
			long time = (long)Math.Max(0d, (_cell.ProtectedUntil - ServerClock.jxi()).TotalSeconds);

			// While protection lasts, the bar is 1 minus the remaining seconds divided by
			// GameConfig.Current.ddd. For example, 21600 seconds left of 86400 gives 0.75.
			if (time > 0) {
				_eventLabel.text = String.Format(Localization.Get("MapCell ProtectedTemple Message"), _cell.Info.Name);
				_progressLabel.text = TimeFormatter.FormatSeconds((float)time);
				_progressSlider.value = 1f - ((float)time / (float)GameConfig.Current.ddd);
				(_progressSlider.foregroundWidget as UISprite).spriteName = "ss2_progress_fill_green";
			}
		}
	}
	#endregion

	#region Nested Types

	private sealed partial class FactionContext {
		/// <summary>
		/// The faction is captured when the item is built, so the click handler shows the name of
		/// the faction that was displayed.
		/// </summary>
		internal int Faction;

		internal void OnSymbolClick(GameObject go) {
			MessageBox.Show(Player.ieg(Faction));
		}
	}

	private sealed partial class LordPanelContext {
		/// <summary>
		/// The panel to refill and the dialog that owns it, both kept for the asynchronous
		/// response.
		/// </summary>
		internal GameObject panel;
		internal MapCellDialog owner;

		internal void OnSymbolClick(GameObject go) {
			// The lord's faction is read at click time through the owner's cell.
			MessageBox.Show(Player.ieg(owner._cell.Lord.Faction));
		}

		// The fetched lord is copied into the cell's lord, which is then cached.
		internal void OnLordLoaded(ChannelResponseType response, Message channel) {
			// The response can arrive after the dialog has closed. In that case the content area
			// must not be touched.
			if (owner.IsDisposed) {
				return;
			}
			// The progress indicator is hidden whatever the outcome. The lord is filled in only on
			// a successful response that includes an owner.
			owner._contentArea.GetChild("Progress").SetActive(false);
			if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Owner != null) {
				owner._cell.Lord.Assign(LordInfo.FromUser(response.Owner));
				owner._cell.Lord.IsCached = true;
				// The existing panel is refilled instead of rebuilding the dialog, so the other
				// items stay as they are.
				owner.SetupLordDetails(panel, owner._cell.Lord);
			}
		}
	}

	private sealed partial class LordContext {
		/// <summary>
		/// The lord captured for the click handler, which opens that player's view.
		/// </summary>
		internal LordInfo lord;

		internal void OnLordClick(GameObject go) {
			NavigationUtility.OpenPlayer(lord);
		}
	}

	#endregion
}

/// <summary>
/// An empty sealed subclass. It adds nothing to SlotCounters.
/// </summary>
public sealed class ExtraRequest : SlotCounters {
}

/// <summary>
/// A request that fixes 412 and the path "sh/map/GetMapCellInfo". It uses the same request and
/// response types as the lord lookup in CreateOwnedLordItem.
/// </summary>
public sealed class MarchRequest : RequestBase<ChannelRequestType, ChannelResponseType> {
	public MarchRequest()
		: base(412, "sh/map/GetMapCellInfo") {
	}
}

/// <summary>
/// The entries are read from and written to the serialized key "A".
/// </summary>
public sealed class CellDataResponse : BaseResponse {
	[SerializedName("A")]
	public VillageEntry[] Entries;
}
