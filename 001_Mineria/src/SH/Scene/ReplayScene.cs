/*
 * Replays a recorded battle. NavigateToReplay stores the chosen item statically, and Start takes
 * it and either loads a stored record or requests it from the server. BeginBattleReplay then
 * builds the battle context, camera and views across frames, fills the attacker and defender
 * panels and starts the engine. The engine's ready callback hides loading and sets the resume
 * time; its completed callback adjusts the shown resources and opens the result dialog. A bad or
 * missing record shows a dialog and then navigates back.
 */
using Mineria.Audio;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.GUI.Control;
using SH.Model;
using SH.View;
using static SH.View.AmmoEmitter;
using System;
using System.Collections;
using UnityEngine;

namespace SH.Scene
{
	public sealed partial class ReplayScene : BaseScene, ILoadingProgress, UIDialog.IFullScreenEffect
	{
		/// <summary>
		/// Passes the chosen item from NavigateToReplay to the next Start; Start clears it after
		/// copying it into cmdSource.
		/// </summary>
		private static ItemDisplayInfo staticSource;
		
		public GameObject CameraController;
		
		public Material CityGridOverlay;
		
		private FullScreenEffect effects;
		
		private CameraController cameraRig;
		
		private IBattleContext processor;
		
		private UnitSelectionView unitView;
		
		private VariantPrefabHolder prefabHolder;
		
		private PlayerView playerView;
		
		private ResourceStock resourceStock;
		
		private ItemDisplayInfo cmdSource;
		
		private StoredRecord packet;
		
		/// <summary>
		/// The engine's start result plus 3000; PopupProc uses it only when it is above 0.
		/// </summary>
		private long replayTime;
		
		/// <summary>
		/// The item must be stored before navigating, since Start of the new scene reads it.
		/// </summary>
		public static void NavigateToReplay(ItemDisplayInfo source)
		{
			staticSource = source;
			SceneManager.NavigateTo(StringTable.Get2(1990684335), StringTable.Get2(1990678884));
		}
		
		/// <summary>
		/// Uses the effect found in Start, so it is null before Start runs.
		/// </summary>
		public UIDialog.FullScreenEffect Effect
		{
			get
			{
				return this.effects.Effect;
			}
			set
			{
				this.effects.Effect = value;
			}
		}
		
		public void FinishLoading()
		{
			this.HideLoading();
		}
		
		public float Progress
		{
			get
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				return (!(loadingBar != null)) ? 0f : loadingBar.Progress;
			}
			set
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				if (loadingBar != null)
				{
					loadingBar.Progress = value;
				}
			}
		}
		
		public float Target
		{
			get
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				return (!(loadingBar != null)) ? 0f : loadingBar.Target;
			}
			set
			{
				LoadingBar loadingBar = base.GetComponentInChildren<LoadingBar>();
				if (loadingBar != null)
				{
					loadingBar.Target = value;
				}
			}
		}
		
		protected override void Start()
		{
			base.Start();
			AudioManager.PlayMusic(StringTable.Get2(1990683967));
			this.effects = UnityEngine.Object.FindObjectOfType<FullScreenEffect>();
			this.cmdSource = staticSource;
			staticSource = null;
			DialogRoot.VisitHistoryInstantiator(this.FindChildByName(StringTable.Get2(1990683852)));
			// 0 to 0.3 covers the load or request; BeginBattleReplay moves on from there.
			this.Progress = 0f;
			this.Target = 0.3f;
			// A stored record is tried first. One whose owner is missing or whose string fails
			// ArmyUnit.IsVersionCurrent shows an error and is not fetched again. With no stored record, the
			// record is requested by name.
			this.packet = StoredRecord.Load(this.cmdSource.RecordName);
			if (this.packet != null)
			{
				if (this.packet.Owner != null && ArmyUnit.IsVersionCurrent(this.packet.Owner.BronzeString))
				{
					base.StartCoroutine(this.BeginBattleReplay());
				}
				else
				{
					ConfirmDialog messageDialog = ConfirmDialog.Create(Localization.Get(StringTable.Get2(1990699327)), Localization.Get(StringTable.Get2(1990684348)));
					messageDialog.OnDialogClosed += new UIDialog.OnDialogClosedHandler(ReplayScene.OnNoReplayDialogClosed);
					this.MoveDialogOverLoading(messageDialog);
				}
			}
			else
			{
				NonStreamingRequest request = new NonStreamingRequest();
				BattleRequest battleRequest = new BattleRequest();
				battleRequest.Name = this.cmdSource.RecordName;
				request.Send(battleRequest).SetMainThreadHandler(new RequestBase<BattleRequest, SpyResponse>.ResponseHandler(this.OnBattleReportReceived));
			}
		}
		
		protected override void _DisposeInternal()
		{
			// Runs while processor still exists, since ReplaySpeed does nothing without it; this
			// sets the global Time.timeScale back to 1.
			this.ReplaySpeed(1);
			ReferenceUtil.DestroyAndClear<PlayerView>(ref this.playerView);
			ReferenceUtil.DestroyAndClear<CameraController>(ref this.cameraRig);
			ReferenceUtil.DestroyAndClear<UnitSelectionView>(ref this.unitView);
			ReferenceUtil.DestroyAndClear<IBattleContext>(ref this.processor);
			ReferenceUtil.DestroyAndClear<VariantPrefabHolder>(ref this.prefabHolder);
			ExplosionView.ClearExplosionMap();
			AmmoEffectSpawner.ClearSpawned();
			AmmoPool.ClearPool();
			base._DisposeInternal();
		}
		
		/// <summary>
		/// Sets both the engine speed and Unity's global time scale, so a speed of 2 runs all
		/// scaled time twice as fast.
		/// </summary>
		private void ReplaySpeed(int speed)
		{
			if (this.processor != null)
			{
				this.processor.Engine.SetSpeed(speed);
				Time.timeScale = (float)speed;
			}
		}
		
		/// <summary>
		/// Built across frames: after each yield the loading bar can redraw between steps.
		/// </summary>
		private IEnumerator BeginBattleReplay()
		{
			this.Progress = 0.2f;
			yield return null;

			// The left side uses the primary grade and scores, and the right side uses the
			// secondary grade and costs.
			ICellProvider leftTroops = new CellProvider(this.packet.primaryGrade, this.packet.scores);
			ICellProvider rightTroops = new CellProvider(this.packet.secondaryGrade, this.packet.costs);
			this.processor = new BattleContext(this.packet.Level, this.packet.Level, this.packet.slot, this.packet.Status, BattleSettings.Current, leftTroops, this.packet.primaryTier, rightTroops, this.packet.secondaryTier, this.packet.stars, this.packet.tier, this.packet.ratio);
			this.prefabHolder = new VariantPrefabHolder(null, this.packet.Rank);
			// The last value is Level / 90: a Level of 45 gives 0.5.
			this.cameraRig = new CameraController(this.CameraController, this.CameraController.GetChild<Camera>(StringTable.Get2(1990696991)), this.prefabHolder.GetPrefabInstance(), this.packet.Level / 90f);
			// Stores the starting resources so that SimulationOverCallback can work out how much
			// the replay changed them.
			this.resourceStock = new ResourceStock();
			if (this.packet.Status != null)
			{
				this.resourceStock.Crystal = this.packet.Status.Crystal;
				this.resourceStock.Mithril = this.packet.Status.Mithril;
				this.resourceStock.Gold = this.packet.Status.Gold;
			}
			GameObject cityPanel = this.FindChildByName(StringTable.Get2(1990697011));
			// Both views get true when the current player was not in the battle.
			this.playerView = new PlayerView(this.packet.Status, cityPanel, this.processor, !this.cmdSource.IsInvolved(Player.Current));
			this.unitView = new UnitSelectionView(this.processor, null, cityPanel, this.CityGridOverlay, !this.cmdSource.IsInvolved(Player.Current));
			this.Progress = 0.3f;
			this.Target = 1f;
			yield return null;

			GameObject attackerPanel = this.GetChild(new object[]
			{
				StringTable.Get2(1990669363),
				StringTable.Get2(1990662583)
			});
			GameObject defenderPanel = this.GetChild(new object[]
			{
				StringTable.Get2(1990669363),
				StringTable.Get2(1990662470)
			});
			attackerPanel.GetChild<UIPrefabLoader>(StringTable.Get2(1990713186)).Prefab = this.cmdSource.Attacker.PortraitPrefab;
			attackerPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).text = this.cmdSource.Attacker.NameWithShortCode.LimitLengthTo(18);
			// Name color: your own user gets the own color, a player of the same faction the ally
			// color, and anyone else the enemy color.
			if (this.cmdSource.Attacker.UserID == Player.Current.UserID)
			{
				attackerPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).color = DialogRoot.OwnColor();
			}
			else
			{
				attackerPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).color = (this.cmdSource.Attacker.Faction != Player.Current.Faction) ? DialogRoot.EnemyColor() : DialogRoot.AllyColor();
			}
			attackerPanel.GetComponent<UIPrefabLoader>().Prefab = this.cmdSource.Attacker.FactionIcon;
			// A city with no owner gets a fixed portrait and a localized name; its color and
			// faction icon are left unchanged.
			if (!this.cmdSource.TargetCity.HasOwner)
			{
				defenderPanel.GetChild<UIPrefabLoader>(StringTable.Get2(1990713186)).Prefab = StringTable.Get2(1990661906);
				defenderPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).text = Localization.Get(StringTable.Get2(1990721496));
			}
			else
			{
				defenderPanel.GetChild<UIPrefabLoader>(StringTable.Get2(1990713186)).Prefab = this.cmdSource.TargetCity.Lord.PortraitPrefab;
				defenderPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).text = this.cmdSource.TargetCity.Lord.NameWithShortCode.LimitLengthTo(18);
				// The portrait and name come from the city's Lord, but the color and icon come
				// from cmdSource.Defender.
				if (this.cmdSource.Defender.UserID == Player.Current.UserID)
				{
					defenderPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).color = DialogRoot.OwnColor();
				}
				else
				{
					defenderPanel.GetChild<UILabel>(StringTable.Get2(1990702797)).color = (this.cmdSource.Defender.Faction != Player.Current.Faction) ? DialogRoot.EnemyColor() : DialogRoot.AllyColor();
				}
				defenderPanel.GetComponent<UIPrefabLoader>().Prefab = this.cmdSource.Defender.FactionIcon;
			}
			// For targets in a system area, two panel children are hidden.
			if (ContinentRegistry.Current.IsSystemArea(this.cmdSource.TargetCity.X, this.cmdSource.TargetCity.Y))
			{
				cityPanel.GetChild(StringTable.Get2(1990697142)).SetActive(false);
				cityPanel.GetChild(StringTable.Get2(1990697025)).SetActive(false);
			}
			// The callbacks are set before Start so that neither event is missed.
			this.processor.Engine.SetReadyCallback(new Action(this.ReinforceFinish));
			this.processor.Engine.SetCompletedCallback(new Action(this.SimulationOverCallback));
			// If Start returns 12000, replayTime becomes 15000; any result of -3000 or less leaves
			// it at 0 or below, and the resume step is skipped.
			this.replayTime = this.processor.Engine.Start(this.packet.Owner.Seed, this.packet.Owner.Layout, this.packet.Owner.BronzeString, 3) + 3000L;
			// The buttons are wired only after the engine starts.
			this.GetEventListener(StringTable.Get2(1990679423)).onClick = new UIEventListener.VoidDelegate(ReplayScene.OnReturnClicked);
			this.GetEventListener(StringTable.Get2(1990684289)).onClick = new UIEventListener.VoidDelegate(ReplayScene.OnCloseClicked);
			UiRefresh.UpdateAnchorsRecursive(base.gameObject, UIRect.AnchorUpdate.OnEnable);
		}
		
		/// <summary>
		/// Without a status the result is shown at once. Otherwise each resource gets insurance
		/// minus its change during the replay. For example, insurance 500 with crystal going from
		/// 1000 to 700 gives 500 - (-300) = 800.
		/// </summary>
		private void SimulationOverCallback()
		{
			if (this.packet.Status == null)
			{
				UpdateManager.BeginInvoke(new Action(this.ShowResult), 0f);
				return;
			}
			long num = this.cmdSource.CrystalInsurance - (this.packet.Status.Crystal - this.resourceStock.Crystal);
			long num2 = this.cmdSource.MithrilInsurance - (this.packet.Status.Mithril - this.resourceStock.Mithril);
			long num3 = this.cmdSource.GoldInsurance - (this.packet.Status.Gold - this.resourceStock.Gold);
			float num4 = 0f;
			// Any nonzero amount is added to the status and taken back out of the player view, and
			// the result is shown with a delay value of 1 instead of 0.
			if (num != 0L || num2 != 0L || num3 != 0L)
			{
				this.packet.Status.Crystal += num;
				this.packet.Status.Mithril += num2;
				this.packet.Status.Gold += num3;
				this.playerView.AddResource(-num, -num2, -num3);
				num4 = 1f;
			}
			UpdateManager.BeginInvoke(new Action(this.ShowResult), num4);
		}
		
		/// <summary>
		/// The popup step is deferred through UpdateManager instead of running inside the engine
		/// callback.
		/// </summary>
		private void ReinforceFinish()
		{
			UpdateManager.BeginInvoke(new Action(this.PopupProc));
		}
		
		/// <summary>
		/// Leaves through a deferred call, not inside the close handler itself.
		/// </summary>
		private static void OnNoReplayDialogClosed(UIDialog dialog)
		{
			UpdateManager.BeginInvoke(new Action(ReplayScene.LeaveReplay));
		}
		
		/// <summary>
		/// Uses the same check as a stored record, plus a success response; any failure shows the
		/// error dialog and then navigates back.
		/// </summary>
		private void OnBattleReportReceived(SpyResponse resp, Message message)
		{
			if (BaseResponse.SUCCESS(resp) && resp.Record != null && resp.Record.Owner != null && ArmyUnit.IsVersionCurrent(resp.Record.Owner.BronzeString))
			{
				// Saved so that the next replay of this record can load it with StoredRecord.Load
				// and skip the request.
				resp.Record.Save();
				this.packet = resp.Record;
				base.StartCoroutine(this.BeginBattleReplay());
			}
			else
			{
				ConfirmDialog messageDialog = ConfirmDialog.Create(Localization.Get(StringTable.Get2(1990699327)), Localization.Get(StringTable.Get2(1990684348)));
				messageDialog.OnDialogClosed += new UIDialog.OnDialogClosedHandler(ReplayScene.OnReportFailedDialogClosed);
				this.MoveDialogOverLoading(messageDialog);
			}
		}
		
		/// <summary>
		/// The context holds both the scene and the dialog so that its close handler can reach
		/// them.
		/// </summary>
		private void ShowResult()
		{
			ReplayScene.ReplayUserContext context = new ReplayScene.ReplayUserContext();
			context.owner = this;
			context.userResult = PlayerInfoDialog.Create(this.cmdSource.CurrentUserResult);
			context.userResult.AddCloseListener(new Action(context.OnResultClosed));
		}
		
		/// <summary>
		/// Hides the loading screen, then sets the resume time only when replayTime is positive.
		/// </summary>
		private void PopupProc()
		{
			this.HideLoading();
			if (this.replayTime > 0L)
			{
				this.unitView.SetResumeReferTime(this.replayTime);
			}
		}
		
		private static void LeaveReplay()
		{
			DialogRoot.NavigateBack();
		}
		
		private static void OnReportFailedDialogClosed(UIDialog dialog)
		{
			UpdateManager.BeginInvoke(new Action(ReplayScene.LeaveReplayAfterError));
		}
		
		private static void LeaveReplayAfterError()
		{
			DialogRoot.NavigateBack();
		}
		
		private sealed partial class ReplayUserContext
		{
			/// <summary>
			/// The dialog created in ShowResult; its close listener is this context's
			/// OnResultClosed.
			/// </summary>
			internal PlayerInfoDialog userResult;
			
			internal ReplayScene owner;
		}
	}
}
