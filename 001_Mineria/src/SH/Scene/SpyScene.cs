/*
 * Shows another city through a spy view, built either from a live spy result or from a saved
 * report. OpenWithSpyInfo and OpenWithReport put their input in static fields. Start picks the
 * path, sets m_inTownHall to false for live views and true for saved ones, and hands a usable
 * record to Process. Process saves the record and requests the player's bonus, and OnBonus then
 * starts the Render coroutine, which builds the views over several frames and reveals resources
 * according to spy level. Live views also run a countdown through OnUpdate and send a release
 * request on disposal; any failure shows an alert that navigates back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Mineria.Utils;

using SH.Controller;
using SH.GUI.Control;
using SH.Model;

using UnityEngine;

namespace SH.Scene
{
	public sealed partial class SpyScene : Mineria.GUI.BaseScene, IUpdatable, Mineria.GUI.ILoadingProgress, Mineria.GUI.UIDialog.IFullScreenEffect
	{
		private const int TempleCellType = 8;
		/// <summary>
		/// Divisor that turns the record's Level into the camera scale; for example, a Level of 900
		/// gives 10.
		/// </summary>
		private const float TileUnitSize = 90f;

		public GameObject ViewRoot;
		public GameObject ViewCamera;
		
		public Material CityCloudOverlay;

		private FullScreenEffect	m_fullScreenEffect;
		private CameraController	m_cityCamera;
		private ArmyRenderer		m_cityView;
		private CombatArmyManager	m_cityBackground;
		private VariantPrefabHolder	m_tileRenderer;
		private TileLayer			m_citySprites;
		private UILabel				m_spyTimer;
		private OwnerPanel			m_header;
		private GuildEntryView		m_guildBanner;
		private ResourceDisplay		m_resourceDisplay;
		/// <summary>
		/// True for saved reports. It turns off the countdown and the release request and shows
		/// elapsed time instead.
		/// </summary>
		private bool				m_inTownHall;
		private MapCell				m_mapCell;
		private StoredRecord		m_cityResponse;
		/// <summary>
		/// Process sets this to the record's timestamp; for live views FinishLoading then resets it
		/// to local now, and the countdown starts from that point.
		/// </summary>
		private DateTime			m_spyEnd;

		/// <summary>
		/// Handoff fields that Start reads and resets; a pending OpenCell takes priority over
		/// OpenCity.
		/// </summary>
		private static MapCell OpenCell = null;
		private static SpyResponse OpenSpy = null;
		private static ItemDisplayInfo OpenCity = null;

		/// <summary>
		/// Live path. X and Y are assigned onto the clone explicitly, and these are the coordinates
		/// the release request in _DisposeInternal sends.
		/// </summary>
		public static void OpenWithSpyInfo(MapCell cell, SpyResponse spy)
		{
			MainScene.SetPendingMapTarget(cell.CenterMapLocation);
			OpenCell = (MapCell) cell.Clone();
			OpenCell.X = cell.X;
			OpenCell.Y = cell.Y;
			OpenSpy = spy;
			Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990627799), StringTable.Get2(1990678884));
		}
		
		/// <summary>
		/// Saved-report path; Start reads the report's SpyNetString and Cell.
		/// </summary>
		public static void OpenWithReport(ItemDisplayInfo city)
		{
			OpenCity = city;
			Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990627799), StringTable.Get2(1990678884));
		}
		
		/// <summary>
		/// Runs on every ScreenUpdate tick while registered. The time left is m_spyEnd plus
		/// CitySpyExtra minutes, minus now; with 2 extra minutes the label starts near 2:00 and
		/// switches to the warning color below 10 seconds.
		/// </summary>
		public void OnUpdate()
		{
			TimeSpan span = m_spyEnd.AddMinutes(GameConfig.Current.CitySpyExtra) - DateTime.Now;
			if (span.TotalMinutes > 0)
			{
				m_spyTimer.text = TimeFormatter.FormatDuration(span);
				if (span.TotalSeconds < 10)
				{
					m_spyTimer.color = DialogRoot.GetWarningColor();
				}
			}
			else
			{
				// gone
				UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.ScreenUpdate);
				// The callback has already been unregistered at this point, so only one alert
				// appears; closing it leaves the scene.
				ConfirmDialog.Alert(
					Localization.Get(StringTable.Get2(1990671965)), 
					Localization.Get(StringTable.Get2(1990627809)))
						.SetCallback(result => DialogRoot.NavigateBack());
			}
		}

		/// <summary>
		/// For live views the countdown starts only once loading has finished. OnUpdate is called
		/// once right away so the label is filled before the first tick.
		/// </summary>
		public void FinishLoading()
		{
			HideLoading();
			if (m_inTownHall == false)
			{
				m_spyEnd = DateTime.Now;
				OnUpdate();
				UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.ScreenUpdate);
			}
		}
		
		public float Progress
		{
			get 
			{
				var bar = GetComponentInChildren<LoadingBar>();
				return bar == null ? 0.0f : bar.Progress;
			}
			set
			{
				var bar = GetComponentInChildren<LoadingBar>();
				if (bar != null) bar.Progress = value;
			}
		}
		
		public float Target
		{
			get 
			{
				var bar = GetComponentInChildren<LoadingBar>();
				return bar == null ? 0.0f : bar.Target;
			}
			set
			{
				var bar = GetComponentInChildren<LoadingBar>();
				if (bar != null) bar.Target = value;
			}
		}
		
		public Mineria.GUI.UIDialog.FullScreenEffect Effect
		{
			get
			{
				return m_fullScreenEffect.Effect;
			}
			set
			{
				m_fullScreenEffect.Effect = value;
			}
		}

		protected override void Start()
		{
			base.Start();
			m_fullScreenEffect = FindObjectOfType<FullScreenEffect>();
			
			DialogRoot.SetContainer(this.FindChildByName(StringTable.Get2(1990683852)));
			Player.Current.MainCity.SelectedBuilding = null;
			
			Progress = 0.0f;
			Target = 0.2f;
			if (OpenCell != null)
			{
				m_mapCell = OpenCell;
				m_inTownHall = false;
				OpenCell = null;

				// Read and cleared, like OpenCell, so the next opening starts without this spy
				// result.
				SpyResponse spy = OpenSpy;
				OpenSpy = null;

				// A successful spy with a record increments a player counter and goes to Process.
				// Anything else goes to the alert overload that shows the response's error.
				if (Mineria.Network.BaseResponse.SUCCESS(spy) && spy.Record != null)
				{
					Player.Current.IncrementCounter(45, 1);
					Process(spy.Record);
				}
				else
				{
					OnRequest(spy);
				}
			}
			else if (OpenCity != null)
			{
				string spynetString = OpenCity.SpyNetString;
				m_mapCell = OpenCity.Cell;
				m_inTownHall = true;
				OpenCity = null;

				// The report is first loaded locally; only when that fails or has no Kind is it
				// fetched from the server, using SpyNetString as the name.
				StoredRecord cs = StoredRecord.Load(spynetString);
				if (cs != null && cs.Kind != null)
				{
					Process(cs);
				}
				else
				{
					NonStreamingRequest request = new NonStreamingRequest();
					BattleRequest query = new BattleRequest();
					query.Name = spynetString;

					request
						.Send(query)
						.SetMainThreadHandler(new RequestBase<BattleRequest, SpyResponse>.ResponseHandler(OnSpyLoaded));
				}
				
			}
			else
			{
				// When neither handoff is set, the missing-record alert is shown.
				OnRequest();
			}
		}

		/// <summary>
		/// Shows the server's error when there is one, otherwise a generic message; closing the
		/// alert navigates back.
		/// </summary>
		private void OnRequest(Mineria.Network.BaseResponse response)
		{
			string message = Localization.Get(StringTable.Get2(1990684263));
			if (response != null && response.Error != null)
			{
				message = ErrorLocalizer.Describe(response.Error);
			}
			ConfirmDialog error = ConfirmDialog.Alert(
				Localization.Get(StringTable.Get2(1990699327)), 
				message);
			error.OnDialogClosed += e => UpdateManager.BeginInvoke(DialogRoot.NavigateBack);
			MoveDialogOverLoading(error);
		}

		/// <summary>
		/// Shared step for both paths: it saves and keeps the record and its timestamp, then waits
		/// for the bonus reply before rendering.
		/// </summary>
		private void Process(StoredRecord response)
		{
			Progress = 0.2f;
			Target = 0.3f;

			response.Save();
			m_cityResponse = response;
			m_spyEnd = response.Timestamp;

			new UserInfoRequest()
				.Send(new BonusQuery())
				.SetMainThreadHandler(new RequestBase<BonusQuery, BonusResponse>.ResponseHandler(OnBonus));
		}

		/// <summary>
		/// Alert for a missing or incomplete record. It uses a different message from the response
		/// overload.
		/// </summary>
		private void OnRequest()
		{
			ConfirmDialog error = ConfirmDialog.Alert(
				Localization.Get(StringTable.Get2(1990699327)), 
				Localization.Get(StringTable.Get2(1990684348)));
			error.OnDialogClosed += e => UpdateManager.BeginInvoke(DialogRoot.NavigateBack);
			MoveDialogOverLoading(error);
		}
		
		/// <summary>
		/// For live views only, a release request for the cell's coordinates is sent without
		/// waiting for a reply. The countdown callback and every view built here are then cleared.
		/// </summary>
		protected override void _DisposeInternal()
		{	
			if (m_inTownHall == false && m_mapCell != null)
			{
				SpyReleaseRequest request = new SpyReleaseRequest();
				ChannelRequestType c = new ChannelRequestType();
				c.ContinentId = m_mapCell.Continent.ID;
				c.X = m_mapCell.X;
				c.Y = m_mapCell.Y;
				request.Send(c);
			}
			UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.ScreenUpdate);
			ReferenceUtil.DestroyAndClear(ref m_resourceDisplay);
			ReferenceUtil.DestroyAndClear(ref m_tileRenderer);
			ReferenceUtil.DestroyAndClear(ref m_cityCamera);
			ReferenceUtil.DestroyAndClear(ref m_cityView);
			ReferenceUtil.DestroyAndClear(ref m_cityBackground);
			ReferenceUtil.DestroyAndClear(ref m_citySprites);
			ReferenceUtil.DestroyAndClear(ref m_header);
			ReferenceUtil.DestroyAndClear(ref m_guildBanner);
			base._DisposeInternal();
		}

		private void OnSpyLoaded(SpyResponse response, Message reply)
		{
			// Record and Kind must both be present because Render reads Kind.City throughout.
			if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Record != null && response.Record.Kind != null)
			{
				Process(response.Record);
			}
			else
			{
				OnRequest();
			}
		}

		private void OnBonus(BonusResponse response, Message reply)
		{
			if (Mineria.Network.BaseResponse.SUCCESS(response))
			{
				// The bonus is stored on the current player before the views are rendered.
				Player.Current.Bonus = response.Bonus;
				StartCoroutine(Render());
			}
			else
			{
				OnRequest(response);
			}
		}

		/// <summary>
		/// Three frames of work: first setup and trap filtering, then tiles, camera and renderer
		/// (bar 0.3 to 0.4), then city setup and panels (target 1.0).
		/// </summary>
		private IEnumerator Render()
		{
			m_spyTimer = this.GetChild<UILabel>(StringTable.Get2(1990684218), StringTable.Get2(1990702965));
			// For saved reports the timer widget is widened to 640 and shows how long ago the
			// report was taken, measured with the server clock.
			if (m_inTownHall)
			{
				this.GetChild<UIWidget>(StringTable.Get2(1990684218)).width = 640;
				m_spyTimer.text = string.Format(
					Localization.Get(StringTable.Get2(1990684214)),
					TimeFormatter.FormatDurationStyled(ServerClock.Now() - m_spyEnd, TimeFormatter.TimeFormatStyle.Uptime));
			}
			
			this.GetEventListener(StringTable.Get2(1990679423)).onClick = OnBackClicked;

			// Leave out traps
			List<Building> filteredCity = new List<Building>();
			for (int i = 0; i < m_cityResponse.Kind.City.Buildings.Count; ++i)
			{
				if (m_cityResponse.Kind.City.Buildings[i].Info.Building.IsTrap == false)
				{
					filteredCity.Add(m_cityResponse.Kind.City.Buildings[i]);
				}
			}
			// The building array is replaced with the filtered list, so every view built later
			// sees the city without traps.
			m_cityResponse.Kind.City.BuildingsArray = filteredCity.ToArray();

			Progress = 0.3f;
			Target = 0.4f;
			yield return null;

			m_tileRenderer = new VariantPrefabHolder(ViewRoot, m_cityResponse.Rank);
			m_cityCamera = new CameraController(
				ViewCamera, 
				ViewCamera.GetChild<Camera>(StringTable.Get2(1990696991)),
				m_tileRenderer.GetPrefabInstance(),
				m_cityResponse.Level / TileUnitSize);
			m_cityView = new ArmyRenderer(
				m_cityResponse.Kind.City,
				ViewCamera.GetChild<Camera>(StringTable.Get2(1990696991)));

			Progress = 0.4f;
			Target = 1.0f;
			yield return null;

			// Mode and both resolvers are set before any view that reads the city is built.
			m_cityResponse.Kind.City.mode = PlayerCity.CityMode.Spy;
			m_cityResponse.Kind.City.troopResolver = m_cityResponse.secondaryTier;
			m_cityResponse.Kind.City.buildingResolver = new BuildingCostResolver(
				m_cityResponse.secondaryGrade,
				m_cityResponse.costs);
			// For resource cells, the city's troops are wrapped in a new Army and linked to the
			// city.
			if (m_mapCell.IsResource)
			{
				PlayerCity city = m_cityResponse.Kind.City;
				Army army = new Army();
				army.Troops = m_cityResponse.Kind.City.TroopsArray;
				city.linkedArmy = army;
			}
			
			m_cityBackground = new CombatArmyManager(m_cityResponse.Kind.City);
			m_citySprites = new TileLayer(
				m_cityResponse.Kind.City, 
				null, 
				ViewRoot,
				this,
				CityCloudOverlay);
			
			// Crystal and mithril are always shown. Values that are hidden are passed as -1.
			ResourceLoot rb = m_cityResponse.Kind.City.CollectAllLoot();
			var resourceBalanceObject = this.GetChild(StringTable.Get2(1990697142));
			m_resourceDisplay = new ResourceDisplay(resourceBalanceObject);
			m_resourceDisplay.SetCrystal(rb.Crystal);
			m_resourceDisplay.SetMithril(rb.Mithril);
			m_resourceDisplay.SetEnergyVisible(true);
			
			// Gold needs a spy level above 1 unless the cell is a monster, and powder needs a
			// level above 2. For example, level 2 on a player city shows gold but passes -1 for
			// powder.
			if (Player.Current.SpyLevel > 1 || m_mapCell.IsMonster)
			{
				m_resourceDisplay.SetGold(rb.Gold);
			}
			else
			{
				m_resourceDisplay.SetGold(-1);
			}
			
			if (Player.Current.SpyLevel > 2)
			{
				m_resourceDisplay.SetPowder(m_cityResponse.Kind.Holdings.Powder);
			}
			else
			{
				m_resourceDisplay.SetPowder(-1);
			}
			
			// For an owned temple whose owner has a guild, the guild banner and troop gauge
			// replace the resource display; other owned cities get an owner panel. In both cases
			// the resource widget is re-anchored 240 to 244 units below the top.
			if (m_cityResponse.Kind.Owner != null)
			{
				if (m_mapCell.Type == TempleCellType 
				    && m_cityResponse.Kind.Owner.GuildInfo != null)
				{
					m_guildBanner = new GuildEntryView(
						this.GetChild(StringTable.Get2(1990697011), StringTable.Get2(1990698050)));
					m_guildBanner.SetGuildInfo(m_cityResponse.Kind.Owner.GuildInfo);
					resourceBalanceObject.SetActive(false);
					GameObject extraInfo = this.GetChild(StringTable.Get2(1990697011), StringTable.Get2(1990684243));
					long troopCount = Troop.CalculateUnitCount(m_cityResponse.Kind.City.troops);
					extraInfo.GetChild<UILabel>(StringTable.Get2(1990711633)).text = Player.Current.FormatNumber(troopCount);
					extraInfo.GetChild<UISlider>(StringTable.Get2(1990656764)).value = 
						troopCount / (float)m_mapCell.Info.TempleTroopCap;
					extraInfo.GetChild(StringTable.Get2(1990697955)).SetActive(false);
					extraInfo.SetActive(true);
				}
				else
				{
					m_header = new OwnerPanel(m_cityResponse.Kind.Owner, this.GetChild(StringTable.Get2(1990697011)));	
				}
				
				var widget = resourceBalanceObject.GetComponent<UIWidget>();
				widget.topAnchor.Set(1f, -240f);
				widget.bottomAnchor.Set(1f, -244f);
				widget.ResetAndUpdateAnchors();
			}
			else
			{
				// With no owner, the banner is hidden and the resource capacity is not shown.
				this.GetChild(StringTable.Get2(1990698050)).SetActive(false);
				m_resourceDisplay.SetCapacityVisible(false);
			}
			
			UiRefresh.UpdateAnchorsRecursive(this.gameObject, UIRect.AnchorUpdate.OnEnable);
		}
	}
}
