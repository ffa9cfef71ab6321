/*
 * Shows a map cell the player owns, or a temple cell owned by a guild member, as its own scene.
 * The static openers check permission, put the cell and optional army in static fields and
 * navigate. Start takes those fields, clears them, and asks the server for the cell's city by
 * continent and coordinates. If that reply fails, an alert appears and the scene navigates back.
 * If it succeeds, the OnRequest coroutine builds the camera, renderers and panels over several
 * frames while advancing the loading bar, and _DisposeInternal later destroys the hero panel,
 * renderers, camera, sprites and owner panel.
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
	public sealed partial class ResourceScene : Mineria.GUI.BaseScene, Mineria.GUI.ILoadingProgress, Mineria.GUI.UIDialog.IFullScreenEffect
	{
		/// <summary>
		/// Cell type value that allows OpenForGuildMember and switches OnRequest to the guild
		/// banner and troop gauge layout.
		/// </summary>
		private const int TempleCellType = 8;
		/// <summary>
		/// Divisor that turns the city's Size into the camera's scale argument; for example, a Size
		/// of 1800 gives 20.
		/// </summary>
		private const float TileUnitSize = 90f;

		public GameObject ViewRoot;
		public GameObject ViewCamera;
		
		private FullScreenEffect	m_fullScreenEffect;
		private CameraController	m_cityCamera;
		private ArmyRenderer		m_cityView;
		private CombatArmyManager	m_cityBackground;
		private VariantPrefabHolder	m_tileRenderer;
		private TileLayer			m_citySprites;
		private UILabel				m_mapLocation;
		private OwnerPanel			m_header;
		private GuildEntryView		m_guildBanner;
		private ArmyPanel			m_heroPanel;
		
		/// <summary>
		/// These fields pass data from the static openers to Start. They are set before NavigateTo
		/// and reset to null in Start, so if the scene is reached any other way it sees null and
		/// navigates straight back.
		/// </summary>
		private static MapCell		OpenCell = null;
		private static Army			OpenArmy = null;
		private MapCell				m_mapCell;
		private Army				m_playerArmy;
		
		private PlayerCity			m_currentCity;

		/// <summary>
		/// Only the cell's owner may open it; anyone else gets a permission error and no
		/// navigation. The army is kept as given and later feeds the hero panel and the city's
		/// linked army.
		/// </summary>
		public static void OpenWithArmy(MapCell cell, Army army)
		{
			if (cell.IsOwnedBy(Player.Current))
			{
				MainScene.SetPendingMapTarget(cell.CenterMapLocation);
				OpenArmy = army;
				// The scene works on this clone, not on the caller's cell object.
				OpenCell = (MapCell)cell.Clone();
				Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990697025), StringTable.Get2(1990678884));
			}
			else
			{
				MessageBox.ShowError(ServerErrorCode.ERROR_NO_PERMISSION);
			}
		}

		/// <summary>
		/// Requires both the temple cell type and a guild-member owner. Sets no army, so OnRequest
		/// hides the hero slot.
		/// </summary>
		public static void OpenForGuildMember(MapCell cell)
		{
			if (cell.Type == TempleCellType && cell.IsOwnedByGuildMember(Player.Current))
			{
				MainScene.SetPendingMapTarget(cell.CenterMapLocation);
				OpenCell = (MapCell)cell.Clone();
				Mineria.GUI.SceneManager.NavigateTo(StringTable.Get2(1990697025), StringTable.Get2(1990678884));
			}
			else
			{
				MessageBox.ShowError(ServerErrorCode.ERROR_NO_PERMISSION);
			}
		}

		public void FinishLoading()
		{
			HideLoading();
		}
		
		/// <summary>
		/// The bar is looked up on every get and set. Without a LoadingBar child, reads return 0
		/// and writes are ignored; Target below works the same way.
		/// </summary>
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
		
		/// <summary>
		/// Forwards to the FullScreenEffect found in Start, so it can only be used after Start has
		/// run.
		/// </summary>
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

			// The bar starts at 0 and aims for 0.3 while the server request is in flight.
			Progress = 0.0f;
			Target = 0.3f;
			if (OpenCell != null)
			{
				m_mapCell = OpenCell;
				m_playerArmy = OpenArmy;
				// Cleared right after reading, so a later opening cannot reuse this cell or army.
				OpenCell = null;
				OpenArmy = null;
				
				ArmyCatalogChannel request = new ArmyCatalogChannel();
				ChannelRequestType query = new ChannelRequestType();
				query.ContinentId = m_mapCell.Continent.ID;
				query.X = m_mapCell.X;
				query.Y = m_mapCell.Y;
				
				// The main-thread handler lets OnComplete create dialogs and start coroutines.
				request
					.Send(query)
					.SetMainThreadHandler(new RequestBase<ChannelRequestType, ChannelResponseType>.ResponseHandler(OnComplete));
			}
			else
			{
				// With no pending cell, leaving the scene is deferred through UpdateManager
				// instead of happening inside Start.
				UpdateManager.BeginInvoke(DialogRoot.NavigateBack);
			}
		}

		protected override void _DisposeInternal()
		{
			ReferenceUtil.DestroyAndClear(ref m_heroPanel);
			ReferenceUtil.DestroyAndClear(ref m_tileRenderer);
			ReferenceUtil.DestroyAndClear(ref m_cityCamera);
			ReferenceUtil.DestroyAndClear(ref m_cityView);
			ReferenceUtil.DestroyAndClear(ref m_cityBackground);
			ReferenceUtil.DestroyAndClear(ref m_citySprites);
			ReferenceUtil.DestroyAndClear(ref m_header);
			base._DisposeInternal();
		}

		private void OnComplete(ChannelResponseType response, Message reply)
		{
			// Needs both a success status and a city; a successful response with no city also
			// takes the error path.
			if (Mineria.Network.BaseResponse.SUCCESS(response) && response.City != null)
			{
				m_currentCity = response.City;
				// For resource cells, the cell's resource data replaces the city's resources
				// before anything is rendered.
				if (response.Cell != null && response.Cell.IsResource)
				{
					m_currentCity.resources = response.Cell.Resource;
				}
				
				StartCoroutine(OnRequest());
			}
			else
			{
				// Uses a generic localized message unless the server sent an error, which is
				// described instead.
				string message = Localization.Get(StringTable.Get2(1990684263));
				if (response != null && response.Error != null)
				{
					message = ErrorLocalizer.Describe(response.Error);
				}
				ConfirmDialog error = ConfirmDialog.Alert(
					Localization.Get(StringTable.Get2(1990699327)), 
					message);
				// Navigating back waits until the alert is closed.
				error.OnDialogClosed += e => UpdateManager.BeginInvoke(DialogRoot.NavigateBack);
				MoveDialogOverLoading(error);
			}
		}

		/// <summary>
		/// Each yield return null ends a frame, so the work is split into three steps. The bar
		/// moves to 0.2, then to 0.3 with a target of 1.0.
		/// </summary>
		private IEnumerator OnRequest()
		{
			m_mapLocation = this.GetChild<UILabel>(StringTable.Get2(1990669363), StringTable.Get2(1990719520));
			m_mapLocation.text = m_mapCell.Coords;
			
			this.GetEventListener(StringTable.Get2(1990679423)).onClick = OnBackClicked;
						
			Progress = 0.2f;
			yield return null;
			
			// The camera controller takes this holder's prefab instance, so the holder must be
			// created first.
			m_tileRenderer = new VariantPrefabHolder(ViewRoot, m_currentCity.Background);
			m_cityCamera = new CameraController(
				ViewCamera, 
				ViewCamera.GetChild<Camera>(StringTable.Get2(1990696991)),
				m_tileRenderer.GetPrefabInstance(),
				m_currentCity.Size / TileUnitSize);
			m_cityView = new ArmyRenderer(
				m_currentCity,
				ViewCamera.GetChild<Camera>(StringTable.Get2(1990696991)));

			Progress = 0.3f;
			Target = 1.0f;
			yield return null;
			
			GameObject centre = this.GetChild(StringTable.Get2(1990697011));
			// Mode and linked army must be set on the city before CombatArmyManager and TileLayer
			// are built from it.
			m_currentCity.mode = PlayerCity.CityMode.Resource;
			m_currentCity.linkedArmy = m_playerArmy;
			m_cityBackground = new CombatArmyManager(m_currentCity);
			m_citySprites = new TileLayer(
				m_currentCity, 
				null, 
				ViewRoot,
				this,
				null);
			
			// With an army, the hero panel is built from that army but left disabled; without one,
			// the hero slot is hidden.
			if (m_playerArmy != null)
			{
				m_heroPanel = new ArmyPanel(
					new HeroInventory(m_playerArmy, Player.Current), 
					centre.GetChild(StringTable.Get2(1990697025)));
				m_heroPanel.SetEnabled(false);
			}
			else
			{
				centre.GetChild(StringTable.Get2(1990697025)).SetActive(false);
			}
			
			// For a temple, when the player is in a guild, the guild banner and troop gauge
			// replace the hero slot and owner panel. For example, 450 troops against a cap of 900
			// sets the slider to 0.5.
			if (m_mapCell.Type == TempleCellType
			    && Player.Current.GuildInfo != null)
			{
				m_guildBanner = new GuildEntryView(centre.GetChild(StringTable.Get2(1990698050)));
				m_guildBanner.SetGuildInfo(Player.Current.GuildInfo);
				centre.GetChild(StringTable.Get2(1990697025)).SetActive(false);
			
				GameObject extraInfo = this.GetChild(StringTable.Get2(1990697011), StringTable.Get2(1990684243));
				long troopCount = Troop.CalculateUnitCount(m_currentCity.troops);
				extraInfo.GetChild<UILabel>(StringTable.Get2(1990711633)).text = troopCount.ToString(StringTable.Get2(1990700658));
				extraInfo.GetChild<UISlider>(StringTable.Get2(1990656764)).value = 
					troopCount / (float)m_mapCell.Info.TempleTroopCap;
				extraInfo.GetChild<UILabel>(StringTable.Get2(1990697955)).text = 
					TimeFormatter.FormatLocalized(StringTable.Get2(1990715296), new object[] { m_mapCell.Info.TempleTroopCap });
				
				extraInfo.SetActive(true);
			}
			else
			{
				m_header = new OwnerPanel(Player.Current, centre);		
			}
			
			// Anchors are refreshed once, after every panel has been shown or hidden.
			UiRefresh.UpdateAnchorsRecursive(this.gameObject, UIRect.AnchorUpdate.OnEnable);
		}
	}
}
