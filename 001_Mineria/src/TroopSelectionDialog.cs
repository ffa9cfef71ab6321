/*
 * Lets the player pick troops for a march from a city or an existing army to a map cell, then
 * sends the matching request. _InitializeDialog fills two observable lists, sets the button text
 * and gold cost, and lays out the slots. After that, changes to marchTroops drive RefreshSlots and
 * RefreshTempleCapacity through event handlers. ConfirmStart checks gold, troop counts and temple
 * room, then StartCityMarch or StartArmyMarch picks a Send method, some behind a confirmation.
 * Each Send method marks the route, sends the request and closes the dialog, leaving a context
 * object whose Owner lets the reply handler still read the dialog's fields.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;
using SH.Model;

public sealed partial class TroopSelectionDialog : UIDialog, ITimestamped
{
	/// <summary>
	/// Slot widgets are kept at a multiple of five, one row per five; RefreshSlots grows or trims
	/// this list to fit marchTroops.
	/// </summary>
	private List<TroopSlot> troopSlots;
	private GameObject buttonList;
	private UISprite backgroundSprite;
	private TroopTransferDialog transferDialog;
	private UIWidget targetBackground;
	private UIWidget templePanel;
	private bool isReinforcement;
	/// <summary>
	/// _InitializeDialog sets at most one of sourceCity and sourceArmy, based on the type of its
	/// source argument; the Start paths and several checks branch on which one is non-null.
	/// </summary>
	private PlayerCity sourceCity;
	private Army sourceArmy;
	private MapCell targetCell;
	/// <summary>
	/// Gold charged for the march, looked up by main city hall level from one of two config entries
	/// chosen by isReinforcement; of the handlers here, only TroopAttackContext deducts it.
	/// </summary>
	private int goldCost;
	/// <summary>
	/// Troops already in the target temple, as reported by the temple info reply; it stays zero
	/// until that reply succeeds.
	/// </summary>
	private long templeTroopCount;
	/// <summary>
	/// Chooses what the ForceExit button does next: true fills marchTroops from availableTroops,
	/// false empties it back; it flips after each use.
	/// </summary>
	private bool fillOnToggle;
	private ObservableList<Troop> marchTroops;
	/// <summary>
	/// For a city source this is filled with Clone() of each city troop; the city's own list is
	/// only reduced in TroopAttackContext.OnAttackResult after a successful reply.
	/// </summary>
	private ObservableList<Troop> availableTroops;

	public TroopSelectionDialog()
	{
	}

	public ObservableList<Troop> GetGarrisonTroops()
	{
		return this.marchTroops;
	}

	public ObservableList<Troop> GetSelectedTroops()
	{
		return this.availableTroops;
	}

	/// <summary>
	/// Temple capacity minus the troops already inside; unlike the checks in ConfirmStart, this
	/// does not subtract marchTroops.
	/// </summary>
	public long GetFreeRoom()
	{
		return this.targetCell.Info.TempleTroopCap - this.templeTroopCount;
	}

	/// <summary>
	/// Returns 0 when there is no source. Otherwise it returns the player's distance time from the
	/// city's map point, or the army's displayed point, to the cell centre, with the third argument
	/// set to the inverse of isReinforcement.
	/// </summary>
	public float GetTravelSeconds()
	{
		float seconds = 0;
		if (this.sourceCity != null)
		{
			System.TimeSpan duration = Player.Current.Distance(this.targetCell.CenterMapPoint, this.sourceCity.MapPoint, !this.isReinforcement);
			seconds = (float)duration.TotalSeconds;
		}
		else if (this.sourceArmy != null)
		{
			seconds = (float)Player.Current.Distance(this.targetCell.CenterMapPoint, this.sourceArmy.CurrentDisplayMapPoint, !this.isReinforcement).TotalSeconds;
		}
		return seconds;
	}

	public bool CrossesTemple()
	{
		bool crosses = false;
		if (this.sourceCity != null)
		{
			crosses = SH.Model.WayPoint.IsPathAcrossTemple(this.targetCell.CenterMapPoint, this.sourceCity.MapPoint);
		}
		else if (this.sourceArmy != null)
		{
			crosses = SH.Model.WayPoint.IsPathAcrossTemple(this.targetCell.CenterMapPoint, this.sourceArmy.CurrentDisplayMapPoint);
		}
		return crosses;
	}

	private bool IsAlliedTemple()
	{
		return this.targetCell.Type == 8 && this.targetCell.IsOwnedByGuildMember(Player.Current);
	}

	protected void _InitializeDialog(SH.Model.MapCell cell, object source, bool reinforce)
	{
		this._animation = UIDialog.AnimationType.None;
		this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		this._fullScreenEffect = UIDialog.FullScreenEffect.BottomHalf;
		this.marchTroops = new ObservableList<Troop>("Target", false, true);
		this.availableTroops = new ObservableList<Troop>();
		this.troopSlots = new List<TroopSlot>();
		this.buttonList = this.DialogObject.GetChild("CanvasContents/ButtonList");
		this.backgroundSprite = this.DialogObject.GetChild<UISprite>("Background/Color");
		this.targetBackground = this.DialogObject.GetChild<UIWidget>("Target/Background");
		this.templePanel = this.DialogObject.GetChild<UIWidget>("Temple/Background");
		this.fillOnToggle = true;
		this.targetCell = cell;
		this.isReinforcement = reinforce;
		// For a temple owned by the player's guild, the temple panel is shown and the current
		// troop count is requested by continent, X and Y. The reply lands in OnTempleInfoReceived
		// on the main thread, so until then the capacity figures use a count of zero.
		if (this.IsAlliedTemple())
		{
			this.templePanel.gameObject.SetActive(true);
			this.templePanel.GetChild<UILabel>("TroopsAvailable").text = TimeFormatter.FormatLocalized("QuickStart_TroopInformationLabel", new object[] { this.targetCell.Name });
			MarchRequest request = new MarchRequest();
			ChannelRequestType channel = new ChannelRequestType();
			channel.gyj = this.targetCell.Continent.ffu;
			channel.gyk = this.targetCell.X;
			channel.gyl = this.targetCell.Y;
			request.Send(channel).SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(this.OnTempleInfoReceived));
		}
		if (source is PlayerCity)
		{
			this.sourceCity = (source as PlayerCity);
			// The city's troops are cloned one by one into availableTroops; marchTroops starts
			// empty, so a city march begins with nothing selected.
			for (int i = 0; i < this.sourceCity.troops.Count; i++)
			{
				this.availableTroops.Add((Troop)this.sourceCity.troops[i].Clone());
			}
			// The transfer dialog is opened on a later update rather than now, and
			// OpenTransferDialog checks IsDisposed in case this dialog has closed by then.
			Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(this.OpenTransferDialog));
			this.DialogObject.GetChild<UILabel>("InfoElement/Label").text = Localization.Get("QuickStart_AttackFromLabel");
			this.DialogObject.GetChild("Background/Color").SetActive(true);
			this.DialogObject.GetChild<UILabel>("Background/Color/Temple/ForceExit/Label").text = Localization.Get("QuickStart_ForceExitButton");
		}
		else if (source is SH.Model.Army)
		{
			this.sourceArmy = (source as SH.Model.Army);
			// An army's troops go straight into marchTroops and availableTroops stays empty; slot
			// clicks and the toggle button act only for a city source.
			this.marchTroops.AddRange(this.sourceArmy.Troops);
			this.DialogObject.GetChild<UILabel>("InfoElement/Label").text = string.Format(Localization.Get("QuickStart_ArmyLabel"), this.sourceArmy.Name);
			this.DialogObject.GetChild("Background/Color").SetActive(false);
		}
		string buttonText = Localization.Get("QuickStart_StartButton");
		// A reinforcement keeps the start label. Otherwise an unowned resource cell gets the claim
		// label, a cell of Type 1 the occupy label and anything else the attack label.
		// StartCityMarch and StartArmyMarch use the same order to pick a request.
		if (reinforce)
		{
			this.goldCost = (int)GameConfig.Find(GameConfig.Current.dfv, (int)Player.Current.MainCity.CityHall.Level);
		}
		else
		{
			if (this.targetCell.IsResource && !this.targetCell.HasOwner)
			{
				buttonText = Localization.Get("QuickStart_ClaimButton");
			}
			else if (this.targetCell.Type == 1)
			{
				buttonText = Localization.Get("button_occupy");
			}
			else
			{
				buttonText = Localization.Get("QuickStart_AttackButton");
			}
			this.goldCost = (int)GameConfig.Find(GameConfig.Current.dfu, (int)Player.Current.MainCity.CityHall.Level);
		}
		// With a cost, the icon and amount are shown and the button label moves 12 down to make
		// room; a cost of zero or less hides both and recentres the label. Example: 12500 is shown
		// as 12,500.
		if (this.goldCost > 0)
		{
			this.DialogObject.GetChild("CanvasContents/StartButton/GoldCostIcon").SetActive(true);
			this.DialogObject.GetChild("CanvasContents/StartButton/GoldCostLabel").SetActive(true);
			this.DialogObject.GetChild("CanvasContents/StartButton/Label").transform.localPosition = new Vector3(0, -12, 0);
			this.DialogObject.GetChild<UILabel>("CanvasContents/StartButton/GoldCostLabel").text = this.goldCost.ToString("#,#0");
		}
		else
		{
			this.DialogObject.GetChild("CanvasContents/StartButton/GoldCostIcon").SetActive(false);
			this.DialogObject.GetChild("CanvasContents/StartButton/GoldCostLabel").SetActive(false);
			this.DialogObject.GetChild("CanvasContents/StartButton/Label").transform.localPosition = new Vector3(0, 0, 0);
		}
		this.DialogObject.GetChild<UILabel>("CanvasContents/DistanceLabel/DistanceValue").text = TimeFormatter.FormatDuration(System.TimeSpan.FromSeconds(this.GetTravelSeconds()));
		this.DialogObject.GetChild<UILabel>("CanvasContents/StartButton/Label").text = buttonText;
		this.DialogObject.GetChild("Background/Color/Temple/ForceExit").GetEventListener().onClick = this.OnToggleTroopsClicked;
		this.DialogObject.GetChild("CanvasContents/StartButton").GetEventListener().onClick = this.OnStartClicked;
		// Layout runs once here, before the list handlers are attached, so the AddRange for an
		// army does not cause extra refreshes; later changes to marchTroops refresh through the
		// handlers.
		this.RefreshSlots();
		this.marchTroops.CollectionChanged += this.OnTroopsChanged;
		this.marchTroops.PropertyChanged += this.OnTroopPropertyChanged;
		// The warning is queued for a later update rather than shown during initialisation.
		if (this.CrossesTemple())
		{
			Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(ShowTempleRouteWarning));
		}
	}

	/// <summary>
	/// Checks run in order: first enough gold. For a city there must then be at least one troop
	/// type, a unit count within the main city's MaxArmySize and, for an allied temple, room for
	/// the marching units. An army source only gets the temple check. Example: a cap of 1000, with
	/// 700 inside and 400 marching, gives 1100 &gt; 1000, so the capacity error is shown and
	/// nothing is sent.
	/// </summary>
	private void ConfirmStart()
	{
		if (Player.Current.MainCity.GoldAvailable >= this.goldCost)
		{
			if (this.sourceCity != null)
			{
				if (this.marchTroops.Count > 0)
				{
					if (Troop.CalculateUnitCount(this.marchTroops) <= Player.Current.MainCity.MaxArmySize)
					{
						if (this.IsAlliedTemple() && Troop.CalculateUnitCount(this.marchTroops) + this.templeTroopCount > this.targetCell.Info.TempleTroopCap)
						{
							MessageBox.brv(ServerErrorCode.ERROR_TEMPLE_EXCEED_TROOP_CAPACITY);
						}
						else
						{
							this.StartCityMarch();
						}
					}
					else
					{
						MessageBox.brw(TimeFormatter.FormatLocalized("QuickStart_ExceedsMarchCapacityAlertMsg", new object[] { Player.Current.MainCity.MaxArmySize }));
					}
				}
				else
				{
					MessageBox.brw(Localization.Get("QuickStart_NoTroopsAlertMsg"));
				}
			}
			else if (this.sourceArmy != null)
			{
				if (this.IsAlliedTemple() && Troop.CalculateUnitCount(this.marchTroops) + this.templeTroopCount > this.targetCell.Info.TempleTroopCap)
				{
					MessageBox.brv(ServerErrorCode.ERROR_TEMPLE_EXCEED_TROOP_CAPACITY);
				}
				else
				{
					this.StartArmyMarch();
				}
			}
		}
		else
		{
			// When short of gold, the confirm dialog shows the shortfall priced through the
			// GoldRestoreCost curve and rounded up. OnBuyGold runs on dismiss, buys the shortfall
			// and calls ConfirmStart again. Example: a cost of 500 with 300 held prices a
			// shortfall of 200.
			ConfirmDialog2.Show((long)System.Math.Ceiling(MathUtils.EvaluateCurve(GameConfig.Current.GoldRestoreCost, this.goldCost - Player.Current.MainCity.GoldAvailable))).AddDismissListener(new System.Action(this.OnBuyGold));
		}
	}

	/// <summary>
	/// The handlers come off before Clear, so clearing does not run RefreshSlots on a dialog being
	/// torn down. The transfer dialog and the slot widgets are released before the base teardown.
	/// </summary>
	protected override void _DestroyDialog()
	{
		if (this.marchTroops != null)
		{
			this.marchTroops.CollectionChanged -= this.OnTroopsChanged;
			this.marchTroops.PropertyChanged -= this.OnTroopPropertyChanged;
			this.marchTroops.Clear();
		}
		if (this.transferDialog != null)
		{
			this.transferDialog.CloseDialog();
			this.transferDialog = null;
		}
		for (int i = 0; i < this.troopSlots.Count; i++)
		{
			this.troopSlots[i].Dispose();
		}
		this.troopSlots.Clear();
		base._DestroyDialog();
	}

	/// <summary>
	/// An army under attack is refused. A reinforcement to a Type 8 cell asks for confirmation
	/// first, and any other reinforcement is sent directly. An unowned resource gets SendArmyScout,
	/// and a Type 1 cell asks for confirmation and then sends a move. Anything else moves. This
	/// path checks no march queue limit.
	/// </summary>
	private void StartArmyMarch()
	{
		if (!MapViewCache.Instance.IsArmyUnderAttack(this.sourceArmy))
		{
			if (this.isReinforcement)
			{
				if (this.targetCell.Type == 8)
				{
					apz.ihy(this.targetCell.Info.Name, TimeFormatter.FormatLocalized("TempleAttackMessage", new object[] { this.targetCell.Info.Name }), "AttackButton", new System.Action(this.OnConfirmArmyTempleAttack));
				}
				else
				{
					this.SendArmyReinforce();
				}
			}
			else if (this.targetCell.IsResource && !this.targetCell.HasOwner)
			{
				this.SendArmyScout();
			}
			else if (this.targetCell.Type == 1)
			{
				apz.ihy(Localization.Get("button_occupy"), Localization.Get("CityOccupyMessage"), "OccupyButton", new System.Action(this.OnConfirmArmyOccupy));
			}
			else
			{
				this.SendArmyMove();
			}
		}
		else
		{
			MessageBox.brv(ServerErrorCode.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
		}
	}

	/// <summary>
	/// City routing mirrors StartArmyMarch but also requires the count in Player.Current.Report.hwe
	/// to be below MaxMarchQueue; here the resource case gathers and the remaining cases attack.
	/// </summary>
	private void StartCityMarch()
	{
		if (!this.sourceCity.IsUnderAttack)
		{
			if (Player.Current.Report.hwe.Count < Player.Current.MainCity.MaxMarchQueue)
			{
				if (this.isReinforcement)
				{
					if (this.targetCell.Type == 8)
					{
						apz.ihy(this.targetCell.Info.Name, TimeFormatter.FormatLocalized("TempleAttackMessage", new object[] { this.targetCell.Info.Name }), "AttackButton", new System.Action(this.OnConfirmCityTempleAttack));
					}
					else
					{
						this.SendCityReinforce();
					}
				}
				else if (this.targetCell.IsResource && !this.targetCell.HasOwner)
				{
					this.SendCityGather();
				}
				else if (this.targetCell.Type == 1)
				{
					apz.ihy(Localization.Get("button_occupy"), Localization.Get("CityOccupyMessage"), "OccupyButton", new System.Action(this.OnConfirmCityOccupy));
				}
				else
				{
					this.SendCityAttack();
				}
			}
			else
			{
				MessageBox.brw(TimeFormatter.FormatLocalized("ExceedsMaxMarchAlertMsg", new object[] { Player.Current.MainCity.MaxMarchQueue }));
			}
		}
		else
		{
			MessageBox.brv(ServerErrorCode.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
		}
	}

	/// <summary>
	/// Marks both route endpoints with AddCell; ClearRoute makes the same calls with AddTimedCell,
	/// so callers pass it the same two points.
	/// </summary>
	public static void ShowRoute(Vector2 from, Vector2 to)
	{
		MapViewCache.Instance.AddCell(from, 11, 2, StringTable.Get2(1990674672));
		MapViewCache.Instance.AddCell(to, 11, 2, StringTable.Get2(1990674672));
	}

	public static void ClearRoute(Vector2 from, Vector2 to)
	{
		MapViewCache.Instance.AddTimedCell(from, 11, 2, StringTable.Get2(1990674672));
		MapViewCache.Instance.AddTimedCell(to, 11, 2, StringTable.Get2(1990674672));
	}

	/// <summary>
	/// The route is marked from the main city's location. The target cell's continent, X and Y
	/// travel in the request's Hash, Slot and Amount fields, as in every Send method here. This
	/// handler replaces any existing one, unlike the Send methods that append with +.
	/// </summary>
	private void SendCityAttack()
	{
		ArmyAttackContext context = new ArmyAttackContext();
		context.Owner = this;
		TroopSelectionDialog.ShowRoute(Player.Current.MainCity.MapLocation, this.targetCell.CenterMapLocation);
		// Troops are copied to an array before CloseDialog, whose teardown clears marchTroops.
		context.Troops = this.marchTroops.ToArray();
		MarchSender sender = new MarchSender();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		request.Troops = this.marchTroops.ToArray();
		request.Name = Army.GetRandomName();
		sender.Send(request).SetMainThreadHandler(new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnAttackResult));
		this.CloseDialog();
	}

	private void SendCityTempleAttack()
	{
		CombinedAttackContext context = new CombinedAttackContext();
		context.Owner = this;
		TroopSelectionDialog.ShowRoute(Player.Current.MainCity.MapLocation, this.targetCell.CenterMapLocation);
		context.Troops = this.marchTroops.ToArray();
		AttackSenderCombined sender = new AttackSenderCombined();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		request.Troops = context.Troops;
		request.Name = Army.GetRandomName();
		RequestBase<TrainTroopsRequest, MarchResult> pending = sender.Send(request);
		// Combining with the current handler keeps whatever the sender already registered and adds
		// the context's callback after it.
		pending.SetMainThreadHandler(pending.GetMainThreadHandler() + new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnAttackResult));
		this.CloseDialog();
	}

	private void SendCityGather()
	{
		GatherContext context = new GatherContext();
		context.Owner = this;
		TroopSelectionDialog.ShowRoute(Player.Current.MainCity.MapLocation, this.targetCell.CenterMapLocation);
		context.Troops = this.marchTroops.ToArray();
		GatherSender sender = new GatherSender();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		request.Troops = context.Troops;
		request.Name = Army.GetRandomName();
		RequestBase<TrainTroopsRequest, MarchResult> pending = sender.Send(request);
		pending.SetMainThreadHandler(pending.GetMainThreadHandler() + new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnGatherResult));
		this.CloseDialog();
	}

	private void SendCityReinforce()
	{
		TroopAttackContext context = new TroopAttackContext();
		context.Owner = this;
		TroopSelectionDialog.ShowRoute(Player.Current.MainCity.MapLocation, this.targetCell.CenterMapLocation);
		context.Troops = this.marchTroops.ToArray();
		AttackSender sender = new AttackSender();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		request.Troops = context.Troops;
		request.Name = Army.GetRandomName();
		RequestBase<TrainTroopsRequest, MarchResult> pending = sender.Send(request);
		pending.SetMainThreadHandler(pending.GetMainThreadHandler() + new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnAttackResult));
		this.CloseDialog();
	}

	private void SendArmyMove()
	{
		MoveArmyContext context = new MoveArmyContext();
		context.Owner = this;
		context.Origin = this.sourceArmy.CurrentDisplayLocation;
		TroopSelectionDialog.ShowRoute(context.Origin, this.targetCell.CenterMapLocation);
		MoveSender sender = new MoveSender();
		TrainTroopsRequest request = new TrainTroopsRequest();
		// Army requests carry the ArmyID in Label and no troop list.
		request.Label = this.sourceArmy.ArmyID;
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		sender.Send(request).SetMainThreadHandler(new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnMoveResult));
		this.CloseDialog();
	}

	private void SendArmyTempleAttack()
	{
		RecallContext context = new RecallContext();
		context.Owner = this;
		context.Origin = this.sourceArmy.CurrentDisplayLocation;
		TroopSelectionDialog.ShowRoute(context.Origin, this.targetCell.CenterMapLocation);
		CommandRequest514 sender = new CommandRequest514();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Label = this.sourceArmy.ArmyID;
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		sender.Send(request).SetMainThreadHandler(new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnRecallResult));
		this.CloseDialog();
	}

	private void SendArmyScout()
	{
		ScoutContext context = new ScoutContext();
		context.Owner = this;
		context.Origin = this.sourceArmy.CurrentDisplayLocation;
		TroopSelectionDialog.ShowRoute(context.Origin, this.targetCell.CenterMapLocation);
		ScoutSender sender = new ScoutSender();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Label = this.sourceArmy.ArmyID;
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		sender.Send(request).SetMainThreadHandler(new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnScoutResult));
		this.CloseDialog();
	}

	private void SendArmyReinforce()
	{
		ReinforceContext context = new ReinforceContext();
		context.Owner = this;
		context.Origin = this.sourceArmy.CurrentDisplayLocation;
		TroopSelectionDialog.ShowRoute(context.Origin, this.targetCell.CenterMapLocation);
		ReinforceSender sender = new ReinforceSender();
		TrainTroopsRequest request = new TrainTroopsRequest();
		request.Hash = this.targetCell.Continent.ffu;
		request.Slot = this.targetCell.X;
		request.Amount = this.targetCell.Y;
		request.Label = this.sourceArmy.ArmyID;
		RequestBase<TrainTroopsRequest, MarchResult> pending = sender.Send(request);
		pending.SetMainThreadHandler(pending.GetMainThreadHandler() + new RequestBase<TrainTroopsRequest, MarchResult>.ResponseHandler(context.OnReinforceResult));
		this.CloseDialog();
	}

	/// <summary>
	/// Sizes the grid to whole rows of five, counting one extra cell for a city source and keeping
	/// at least one row, then lays the slots out 180 apart and resizes and repositions the dialog.
	/// Example: a city with 7 marching types gives ceil(8/5) = 2 rows, or ten slots. Slot 6 sits at
	/// (-180, -180), and the backgrounds become 180 * (2 + 2) = 720 high, plus 130 when the temple
	/// panel shows.
	/// </summary>
	private void RefreshSlots()
	{
		int rows = System.Math.Max(1, (int)System.Math.Ceiling((this.marchTroops.Count + (this.sourceCity == null ? 0 : 1)) / 5.0));
		while (this.troopSlots.Count < rows * 5)
		{
			TroopSlot slot = new TroopSlot(this.buttonList, Player.Current);
			slot.gam(false);
			slot.kfq().width = 160;
			slot.kfq().height = 160;
			slot.gal(new EventHandler(this.OnSlotClicked));
			this.troopSlots.Add(slot);
		}
		while (this.troopSlots.Count > rows * 5)
		{
			var slot = this.troopSlots[this.troopSlots.Count - 1];
			slot.gam(new EventHandler(this.OnSlotClicked));
			slot.Dispose();
			this.troopSlots.RemoveAt(this.troopSlots.Count - 1);
		}
		for (int i = 0; i < this.troopSlots.Count; i++)
		{
			// Slots past the last marching troop get null, which leaves them empty.
			this.troopSlots[i].gal(i >= this.marchTroops.Count ? null : this.marchTroops[i]);
			this.troopSlots[i].UIObject.transform.localPosition = new Vector3(-360 + 180 * (i % 5), -180 * (i / 5), 0);
		}
		// Only the background sprite grows by the temple panel's 130; targetBackground keeps the
		// row-based height.
		this.backgroundSprite.height = this.targetBackground.height = 180 * (rows + 2);
		if (this.templePanel.gameObject.activeSelf)
		{
			this.backgroundSprite.height += 130;
			this.RefreshTempleCapacity();
		}
		// Places the dialog so the background's bottom edge sits 280 above the bottom of the UI:
		// half the UI height down, then up by 280 plus half the background.
		this.DialogObject.transform.localPosition = new Vector3(0.0f, StorageHelper.GetUiSize().y / -2.0f + 280 + (this.backgroundSprite.height / 2), this.DialogObject.transform.localPosition.z);
		UiRefresh.ResetAnchorsRecursive(this.DialogObject);
	}

	/// <summary>
	/// Shows temple troops plus marching units against the cap as text, as a slider fraction and as
	/// a sprite that switches once the total reaches the cap. Example: 600 inside and 300 marching
	/// with a cap of 1000 shows 900 / 1000 and 0.9.
	/// </summary>
	private void RefreshTempleCapacity()
	{
		if (this.templePanel.gameObject.activeSelf)
		{
			long troops = this.templeTroopCount + Troop.CalculateUnitCount(this.marchTroops);
			this.templePanel.GetChild<UILabel>("TroopCapObjective/Label").text = string.Format("{0} / {1}", troops, this.targetCell.Info.TempleTroopCap);
			this.templePanel.GetChild<UISlider>("TroopCapObjective").value = (float)troops / this.targetCell.Info.TempleTroopCap;
			this.templePanel.GetChild<UISprite>("TroopCapObjective/Condition_Sprite").spriteName = (troops >= this.targetCell.Info.TempleTroopCap) ? "Fill32p" : "Fill32r-1";
		}
	}

	/// <summary>
	/// Only a city source with a non-empty slot reacts. A tap moves one unit back to
	/// availableTroops. When the hold's TimeElapsed exceeds 1, up to 10 move (an amount of 7 moves
	/// all 7), and while the hold continues, the transfer dialog's slider for that type opens.
	/// </summary>
	private void OnSlotClicked(object sender, EventArgs e)
	{
		TroopSlot slot = sender as TroopSlot;
		PressAndHold hold = slot.UIObject.GetComponent<PressAndHold>();
		if (slot != null && slot.gal() != null && slot.gal().Amount > 0 && this.sourceCity != null)
		{
			long amount = System.Math.Min(1, slot.gal().Amount);
			if (hold.TimeElapsed > 1)
			{
				amount = System.Math.Min(10, slot.gal().Amount);
			}
			if (hold.IsHolding)
			{
				this.transferDialog.OpenSliderByType(slot.gal().Type);
			}
			Troop moved = new Troop
			{
				Type = slot.gal().Type,
				Amount = amount
			};
			Troop.AddTroop(this.availableTroops, moved);
			Troop.RemoveTroop(this.marchTroops, moved, true);
		}
	}

	private void OnTroopsChanged(object sender, CollectionChangedEventArgs e)
	{
		this.RefreshSlots();
	}

	private void OnTroopPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		this.RefreshTempleCapacity();
	}

	/// <summary>
	/// Creates the dialog from the QuickStart prefab; cell, source and reinforce are passed in the
	/// order _InitializeDialog takes them.
	/// </summary>
	public static TroopSelectionDialog ShowTroopDialog(SH.Model.MapCell cell, object source, bool reinforce)
	{
		return UIDialog.CreateDialog<TroopSelectionDialog>(DialogRoot.kiu(), "UI4/QuickStart/QuickStart", cell, source, reinforce);
	}

	private void OnTempleInfoReceived(ChannelResponseType response, Message message)
	{
		// The reply can arrive after the dialog closes, so a disposed dialog ignores it; on
		// success the locked label hides and the received count feeds the capacity display.
		if (Mineria.Network.BaseResponse.SUCCESS(response) && !IsDisposed)
		{
			this.templePanel.GetChild("TempleLevel/LockedLabel").SetActive(false);
			this.templeTroopCount = response.ihj;
			this.RefreshTempleCapacity();
		}
	}

	private void OpenTransferDialog()
	{
		if (!IsDisposed)
		{
			// The transfer dialog receives the same two list objects, and for an allied temple is
			// also given this dialog through SetHousing.
			this.transferDialog = TroopTransferDialog.Show(this.sourceCity, this.availableTroops, this.marchTroops, this._lightDismissLayer);
			if (this.IsAlliedTemple())
			{
				this.transferDialog.SetHousing(this);
			}
		}
	}

	/// <summary>
	/// This only acts for a city source. Filling takes the lesser of all available units and the
	/// room left under sourceCity.MaxArmySize, and for an allied temple also the room left in the
	/// temple. It then draws one unit per type per pass until that amount is met or every type is
	/// empty. Example: with types A=3 and B=1 and 3 to take, pass one takes from A and B and pass
	/// two from A, giving A=2, B=1.
	/// </summary>
	private void OnToggleTroopsClicked(GameObject button)
	{
		if (this.sourceCity != null)
		{
			if (this.fillOnToggle)
			{
				List<Troop> picked = new List<Troop>();
				for (int i = 0; i < this.availableTroops.Count; i++)
				{
					picked.Add(
						new Troop { Type = this.availableTroops[i].Type }
					);
				}
				// If marchTroops already fill the limit, remaining is zero or less and the loop
				// takes nothing.
				long remaining = System.Math.Min(Troop.CalculateUnitCount(this.availableTroops), this.sourceCity.MaxArmySize - Troop.CalculateUnitCount(this.marchTroops));
				if (this.IsAlliedTemple())
				{
					remaining = System.Math.Min(remaining, this.targetCell.Info.TempleTroopCap - this.templeTroopCount - Troop.CalculateUnitCount(this.marchTroops));
				}
				bool progressed = true;
				// progressed ends the loop once a full pass finds no units left.
				while (remaining > 0 && progressed != false)
				{
					progressed = false;
					for (int i = 0; i < this.availableTroops.Count && remaining > 0; i++)
					{
						if (this.availableTroops[i].Amount > 0)
						{
							remaining--;
							// Amounts are reduced in place on availableTroops, while picked, a
							// list parallel by index, collects what was taken.
							this.availableTroops[i].Amount = this.availableTroops[i].Amount - 1;
							picked[i].Amount = picked[i].Amount + 1;
							progressed = true;
						}
					}
				}
				for (int i = 0; i < picked.Count; i++)
				{
					if (picked[i].Amount > 0)
					{
						Troop.AddTroop(this.marchTroops, picked[i]);
					}
				}
				this.DialogObject.GetChild<UILabel>("Background/Color/Temple/ForceExit/Label").text = Localization.Get("ReinforceButton");
			}
			else
			{
				// Emptying returns every marching troop to availableTroops and then clears
				// marchTroops.
				for (int i = 0; i < this.marchTroops.Count; i++)
				{
					Troop.AddTroop(this.availableTroops, this.marchTroops[i]);
				}
				this.marchTroops.Clear();
				this.DialogObject.GetChild<UILabel>("Background/Color/Temple/ForceExit/Label").text = Localization.Get("QuickStart_ForceExitButton");
			}
			this.fillOnToggle = !this.fillOnToggle;
		}
	}

	private void OnStartClicked(GameObject button)
	{
		this.ConfirmStart();
	}

	private static void ShowTempleRouteWarning()
	{
		MessageBox.brv(Localization.Get("TempleQuickStartNotSupportedMessage"));
	}

	private void OnBuyGold()
	{
		Player.Current.MainCity.BuyResources(Player.Current, 0, 0, this.goldCost - Player.Current.MainCity.GoldAvailable);
		this.ConfirmStart();
	}

	private void OnConfirmArmyTempleAttack()
	{
		this.SendArmyTempleAttack();
	}

	private void OnConfirmArmyOccupy()
	{
		this.SendArmyMove();
	}

	private void OnConfirmCityTempleAttack()
	{
		this.SendCityTempleAttack();
	}

	/// <summary>
	/// The occupy confirmation for a city sends the same request as a plain attack, just as the
	/// army occupy confirmation sends a plain move.
	/// </summary>
	private void OnConfirmCityOccupy()
	{
		this.SendCityAttack();
	}

	private sealed partial class MoveArmyContext
	{
		/// <summary>
		/// Each context holds the Owner dialog so its reply handler can reach the dialog's fields
		/// after CloseDialog; Origin keeps the army location captured when the request was sent.
		/// </summary>
		internal Vector2 Origin;
		internal TroopSelectionDialog Owner;
	}

	private sealed class TroopAttackContext
	{
		internal Troop[] Troops;
		internal TroopSelectionDialog Owner;

		/// <summary>
		/// Clears the route on every reply. Only when there is no error does it post the alert,
		/// refresh the army's continent, update the report, charge goldCost to the main city and
		/// remove each sent troop from sourceCity's troops. sourceCity is set here because only
		/// SendCityReinforce creates this context.
		/// </summary>
		internal void OnAttackResult(MarchResult result, Message message)
		{
			TroopSelectionDialog.ClearRoute(Player.Current.MainCity.MapLocation, this.Owner.targetCell.CenterMapLocation);
			if (result.Error == null)
			{
				MessageBox.brv(Localization.Get("GroupReclaimTempleAlert"));
				MapViewCache.Instance.RefreshArmyContinent(result.fdl);
				Player.Current.Report.hwj(result.fdl);
				Player.Current.MainCity.Gold -= this.Owner.goldCost;
				for (int i = 0; i < this.Troops.Length; i++)
				{
					Troop.RemoveTroop(this.Owner.sourceCity.troops, this.Troops[i], true);
				}
			}
		}
	}

	private sealed partial class ArmyAttackContext
	{
		internal Troop[] Troops;
		internal TroopSelectionDialog Owner;
	}

	private sealed partial class ScoutContext
	{
		internal Vector2 Origin;
		internal TroopSelectionDialog Owner;
	}

	private sealed partial class RecallContext
	{
		internal Vector2 Origin;
		internal TroopSelectionDialog Owner;
	}

	private sealed partial class GatherContext
	{
		internal Troop[] Troops;
		internal TroopSelectionDialog Owner;
	}

	private sealed partial class CombinedAttackContext
	{
		internal Troop[] Troops;
		internal TroopSelectionDialog Owner;
	}

	private sealed partial class ReinforceContext
	{
		internal Vector2 Origin;
		internal TroopSelectionDialog Owner;
	}
}
