/*
 * Runs the map screen and owns a MapLayer, ArmyController, HighlightOverlay and CommandPanel. The
 * constructor builds them in dependency order: the layer's transform goes to the controller and
 * overlay, and the controller's grid position goes to the command panel. As IMapTile, it picks a
 * tile style and a random variant for each coordinate from the continent found there. Controller
 * property changes feed MapViewCache, the overlay, the current zone and the command panel. Zone
 * changes post a message and switch the HUD into or out of world-map mode. SetShown toggles
 * visibility, and disposal unsubscribes and destroys the owned parts.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class WorldMapPanel : DisposableObject, IMapTile, UIDialog.IFullScreenEffect
{
	public WorldMapPanel(GameObject root, GameObject panel, Material backgroundMaterial, Material armyMaterial, GameObject hud)
	{
		this.rootObject = root;
		this.panelObject = panel;
		this.mapCamera = MineriaExtensions.GetChild<Camera>(this.panelObject, StringTable.Get2(1990696991));
		MapViewCache.Instance.ResetViewArea();
		// The closed styles use copies of the materials, so tinting them grey at 660 and 681
		// leaves the materials shared by the default and army styles unchanged.
		this.defaultStyle = new TileStyle
		{
			gqd = backgroundMaterial,
			gqf = 2,
			gqe = 2,
			gqg = 2f,
			gqh = 2f
		};
		this.closedStyle = new TileStyle
		{
			gqd = new Material(backgroundMaterial),
			gqf = 2,
			gqe = 2,
			gqg = 2f,
			gqh = 2f
		};
		this.closedStyle.gqd.color = new Color32(200, 200, 200, 255);
		this.armyStyle = new TileStyle
		{
			gqd = armyMaterial,
			gqf = 2,
			gqe = 2,
			gqg = 2f,
			gqh = 2f,
			gqi = true,
			gqj = true
		};
		this.closedArmyStyle = new TileStyle
		{
			gqd = new Material(armyMaterial),
			gqf = 2,
			gqe = 2,
			gqg = 2f,
			gqh = 2f,
			gqi = true,
			gqj = true
		};
		this.closedArmyStyle.gqd.color = new Color32(200, 200, 200, 255);
		// This style shares armyMaterial with armyStyle and differs only in using 1 instead of 2
		// for gqg and gqh.
		this.worldMapStyle = new TileStyle
		{
			gqd = armyMaterial,
			gqf = 2,
			gqe = 2,
			gqg = 1f,
			gqh = 1f,
			gqi = true,
			gqj = true
		};
		this.mapLayer = new MapLayer(this.rootObject);
		// The controller and the overlay are parented under the layer's bfa transform. The
		// starting grid position is the main city's buc and bud, converted through its continent's
		// fgj.
		this.armyController = new ArmyController(this.panelObject, this.mapCamera, this.mapLayer.bfa().transform);
		this.armyController.GridPosition = Player.Current.MainCity.Continent.fgj(new UnityEngine.Vector2((float)Player.Current.MainCity.buc, (float)Player.Current.MainCity.bud));
		this.armyController.PropertyChanged += new PropertyChangedEventHandler(this.OnControllerPropertyChanged);
		this.highlightOverlay = new HighlightOverlay(16, 16, this, this.mapLayer.bfa().transform);
		this.highlightOverlay.brl(this.armyController.ViewRect);
		this.hudObject = MineriaExtensions.FindChildByName(hud, StringTable.Get2(1990697011));
		this.overlayObject = MineriaExtensions.GetChild(this.hudObject, StringTable.Get2(1990697933));
		// The zoom-out and home buttons are both children of the 1990698124 group, which
		// SetWorldMapMode shows only in world-map mode.
		UIEventListener zoomOutListener = MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.hudObject, new object[]{StringTable.Get2(1990698124), StringTable.Get2(1990698140)}));
		zoomOutListener.onClick = new UIEventListener.VoidDelegate(WorldMapPanel.OnZoomOutClick);
		UIEventListener homeListener = MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.hudObject, new object[]{StringTable.Get2(1990698124), StringTable.Get2(1990698145)}));
		homeListener.onClick = new UIEventListener.VoidDelegate(WorldMapPanel.OnHomeClick);
		this.commandPanel = new CommandPanel(MineriaExtensions.GetChild(hud, StringTable.Get2(1990698164)), Player.Current);
		// The command panel gets the starting grid position before the toggle handler is attached.
		this.commandPanel.had(this.armyController.GridPosition);
		this.commandPanel.had(new EventHandler(this.OnPanelToggled));
		this.UpdateViewSize();
		Player.Current.PropertyChanged += new PropertyChangedEventHandler(this.OnPlayerPropertyChanged);
		// Visibility state is synced with the root's current active flag. This also sets the
		// current zone when the root starts active.
		this.ApplyShown(this.rootObject.activeSelf);
		MapViewCache.Instance.ViewRect = this.armyController.ViewRect;
	}

	public bool IsShown()
	{
		return this.isShown;
	}

	/// <summary>
	/// ApplyShown runs only on a change. The world-map check below runs on every call, so
	/// SetShown(true) while already shown reapplies world-map mode for a world-map zone.
	/// </summary>
	public void SetShown(bool shown)
	{
		if (this.isShown != shown)
		{
			this.ApplyShown(shown);
		}

		if (this.isShown && this.GetCurrentZone() != null && this.GetCurrentZone().IsWorldMap)
		{
			this.SetWorldMapMode(true);
		}
	}

	/// <summary>
	/// World-map mode is cleared first. On showing, the zone at the controller's grid position is
	/// set, and SetCurrentZone turns world-map mode back on when that zone is the world map. Hiding
	/// sets the zone to null while isShown is already false, so no message is posted. The next show
	/// then sees a change from null and posts one.
	/// </summary>
	private void ApplyShown(bool shown)
	{
		this.SetWorldMapMode(false);
		this.isShown = shown;
		this.rootObject.SetActive(this.isShown);
		this.panelObject.SetActive(this.isShown);
		this.commandPanel.khl().SetActive(this.isShown);
		this.armyController.IsEnabled = this.isShown;
		MapViewCache.Instance.IsEnabled = this.isShown;
		if (shown)
		{
			MapViewCache.Instance.ViewRect = MapViewCache.Instance.ViewRect;
			this.highlightOverlay.brl(MapViewCache.Instance.ViewRect);
			this.UpdateViewSize();
			UnityEngine.Vector2 gridPosition = this.armyController.GridPosition;
			// Continents are looked up by the grid position truncated to int.
			this.SetCurrentZone(ContinentRegistry.Current.klk((int)gridPosition.x, (int)gridPosition.y));
			SH.Scene.MainScene.SetPendingMapTarget(this.GetGridPosition());
		}
		else
		{
			this.SetCurrentZone(null);
		}
	}

	/// <summary>
	/// Entering world-map mode calls had(false) on the command panel and hides it along with three
	/// HUD children, then shows the button group. Leaving does the reverse but makes no matching
	/// had call.
	/// </summary>
	private void SetWorldMapMode(bool worldMap)
	{
		if (worldMap)
		{
			this.commandPanel.had(false);
		}
		this.commandPanel.khl().SetActive(!worldMap);
		MineriaExtensions.GetChild(this.hudObject, StringTable.Get2(1990698050)).SetActive(!worldMap);
		MineriaExtensions.GetChild(this.hudObject, StringTable.Get2(1990698066)).SetActive(!worldMap);
		MineriaExtensions.GetChild(this.hudObject, StringTable.Get2(1990698083)).SetActive(!worldMap);
		MineriaExtensions.GetChild(this.hudObject, StringTable.Get2(1990698124)).SetActive(worldMap);
	}

	protected Continent GetCurrentZone()
	{
		return this.currentZone;
	}

	/// <summary>
	/// Messages and mode switches happen only when the zone changes and the panel is shown. System
	/// continents post no message but still set the mode. A ready zone posts its name and ffx, and
	/// a zone that is not ready posts a different text. A null zone posts a third text and leaves
	/// world-map mode.
	/// </summary>
	protected void SetCurrentZone(Continent zone)
	{
		if (this.currentZone != zone)
		{
			this.currentZone = zone;
			if (this.isShown)
			{
				if (this.currentZone != null)
				{
					if (!this.currentZone.IsSystemContinent)
					{
						if (this.currentZone.IsReady)
						{
							MessageDisplay.els(string.Format(Localization.Get(StringTable.Get2(1990697992)), this.currentZone.Name, this.currentZone.ffx));
						}
						else
						{
							MessageDisplay.els(Localization.Get(StringTable.Get2(1990698006)));
						}
					}
					this.SetWorldMapMode(this.currentZone.IsWorldMap);
				}
				else
				{
					MessageDisplay.els(Localization.Get(StringTable.Get2(1990698038)));
					this.SetWorldMapMode(false);
				}
			}
		}
	}

	/// <summary>
	/// These accessors fall back to zero, null or false, or do nothing, while armyController is
	/// null.
	/// </summary>
	public UnityEngine.Vector2 GetGridPosition()
	{
		return (this.armyController == null) ? UnityEngine.Vector2.zero : this.armyController.GridPosition;
	}

	public void SetGridPosition(UnityEngine.Vector2 value)
	{
		if (this.armyController != null)
		{
			this.armyController.GridPosition = value;
		}
	}

	public UnityEngine.Vector2 GetSelectedGrid()
	{
		return (this.armyController == null) ? UnityEngine.Vector2.zero : this.armyController.SelectedGrid;
	}

	public void SetSelectedGrid(UnityEngine.Vector2 value)
	{
		if (this.armyController != null)
		{
			this.armyController.SelectedGrid = value;
		}
	}

	public MapCell GetSelectedCell()
	{
		return (this.armyController == null) ? null : this.armyController.SelectedMapCell;
	}

	public void SetSelectedCell(MapCell value)
	{
		if (this.armyController != null)
		{
			this.armyController.SelectedMapCell = value;
		}
	}

	public bool GetShowAttackArea()
	{
		return this.armyController != null && this.armyController.ShowAttackArea;
	}

	public void SetShowAttackArea(bool enabled)
	{
		if (this.armyController != null)
		{
			this.armyController.ShowAttackArea = enabled;
		}
	}

	public bool GetShowTeleportArea()
	{
		return this.armyController != null && this.armyController.ShowTeleportArea;
	}

	public void SetShowTeleportArea(bool enabled)
	{
		if (this.armyController != null)
		{
			this.armyController.ShowTeleportArea = enabled;
		}
	}

	public GameObject GetPanelObject()
	{
		return this.panelObject;
	}

	public GameObject GetRootObject()
	{
		return this.rootObject;
	}

	public UIDialog.FullScreenEffect Effect
	{
		get
		{
			return this.effect;
		}
		// The value is always stored, but the HUD changes only while shown. The overlay is hidden
		// first. Disabled shows the command panel unless the zone is the world map. BottomHalf
		// hides the command panel and shows the overlay outside the world map. Any other value
		// just hides the command panel.
		set
		{
			this.effect = value;
			if (this.IsShown())
			{
				this.overlayObject.SetActive(false);
				switch (this.effect)
				{
				case UIDialog.FullScreenEffect.Disabled:
					if (this.GetCurrentZone() == null || !this.GetCurrentZone().IsWorldMap)
					{
						this.commandPanel.khl().SetActive(true);
					}
					break;
				case UIDialog.FullScreenEffect.BottomHalf:
					this.commandPanel.khl().SetActive(false);
					if (this.GetCurrentZone() == null || !this.GetCurrentZone().IsWorldMap)
					{
						this.overlayObject.SetActive(true);
					}
					break;
				default:
					this.commandPanel.khl().SetActive(false);
					break;
				}
			}
		}
	}

	/// <summary>
	/// A tile outside any continent gets closedStyle. A world-map zone gets worldMapStyle whatever
	/// its war state. Any other zone starts from closedStyle when closed for war, or defaultStyle
	/// otherwise. When fgf.azm accepts the tile's local position from fgk, the army variant
	/// matching the war state is used instead.
	/// </summary>
	public TileStyle GetTileStyle(Mineria.Data.Rectangle area)
	{
		TileStyle result = this.defaultStyle;
		Continent zone = ContinentRegistry.Current.klk((int)area.X, (int)area.Y);
		if (zone != null)
		{
			if (!zone.IsCurrentlyOpenForWar)
			{
				result = this.closedStyle;
			}
			if (zone.IsWorldMap)
			{
				result = this.worldMapStyle;
			}
			else if (zone.fgf != null)
			{
				UnityEngine.Vector2 vector = zone.fgk(new UnityEngine.Vector2((float)area.X, (float)area.Y));
				if (zone.fgf.azm((int)vector.x, (int)vector.y))
				{
					result = ((!zone.IsCurrentlyOpenForWar) ? this.closedArmyStyle : this.armyStyle);
				}
			}
		}
		else
		{
			result = this.closedStyle;
		}
		return result;
	}

	/// <summary>
	/// Outside any continent the result is 0. Random.Range with ints excludes its maximum, so the
	/// random branch returns 0 half the time and otherwise 0, 1 or 2. Overall that is 0 with odds
	/// 2/3, and 1 and 2 each 1/6. Inside a continent, a position accepted by klj gives 0, and one
	/// accepted by klq with 16 gives 3, before the random roll is reached. The same tile can get a
	/// different variant on each call.
	/// </summary>
	public byte RollTileVariant(int x, int y)
	{
		byte variant = 0;
		Continent zone = ContinentRegistry.Current.klk(x, y);
		if (zone != null)
		{
			if (zone.IsWorldMap)
			{
				variant = (byte)((UnityEngine.Random.Range(0, 2) == 0) ? 0 : UnityEngine.Random.Range(0, 3));
			}
			else
			{
				UnityEngine.Vector2 local = zone.fgk(new UnityEngine.Vector2((float)x, (float)y));
				int localX = (int)local.x;
				int localY = (int)local.y;
				if (ContinentRegistry.Current.klj(localX, localY))
				{
					variant = 0;
				}
				else if (ContinentRegistry.Current.klq(localX, localY, 16))
				{
					variant = 3;
				}
				else
				{
					variant = (byte)((UnityEngine.Random.Range(0, 2) == 0) ? 0 : UnityEngine.Random.Range(0, 3));
				}
			}
		}
		return variant;
	}

	public void ShowArmy(Army army)
	{
		this.armyController.dmi(army);
	}

	public void Refresh()
	{
		// This does nothing once disposed, so late callbacks do not touch destroyed parts.
		if (!this._isDisposed)
		{
			this.highlightOverlay.brl(this.armyController.ViewRect);
			this.mapLayer.bfb();
		}
	}

	private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// The layer's jrw runs only when the watched player property is among the changed names.
		PropertyNameCollection propertyNameCollection = new PropertyNameCollection(e);
		if (propertyNameCollection.Contains(new object[]{StringTable.Get2(1990698961)}))
		{
			this.mapLayer.jrw();
		}
	}

	/// <summary>
	/// The command panel gets the camera viewport's width and height. It is also shown again here
	/// unless the zone is the world map.
	/// </summary>
	private void UpdateViewSize()
	{
		Rect rect = CoordinateConverter.ViewportBounds(this.mapCamera);
		if (this.GetCurrentZone() == null || !this.GetCurrentZone().IsWorldMap)
		{
			this.commandPanel.khl().SetActive(true);
		}
		this.commandPanel.hae(new UnityEngine.Vector2(rect.width, rect.height));
	}

	private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// The four names are checked independently, so one event can run several branches in this
		// order.
		PropertyNameCollection propertyNameCollection = new PropertyNameCollection(e);
		if (propertyNameCollection.Contains(new object[]{StringTable.Get2(1990698203)}))
		{
			MapViewCache.Instance.ViewRect = this.armyController.ViewRect;
			this.highlightOverlay.brl(this.armyController.ViewRect);
		}
		if (propertyNameCollection.Contains(new object[]{StringTable.Get2(1990698286)}))
		{
			UnityEngine.Vector2 gridPosition = this.armyController.GridPosition;
			// A grid move resets the zone, which can post a message, and moves the command panel.
			// It also refreshes the overlay and stores the new pending map target.
			this.SetCurrentZone(ContinentRegistry.Current.klk((int)gridPosition.x, (int)gridPosition.y));
			this.commandPanel.had(gridPosition);
			this.highlightOverlay.brl(this.armyController.ViewRect);
			SH.Scene.MainScene.SetPendingMapTarget(this.GetGridPosition());
		}
		if (propertyNameCollection.Contains(new object[]{StringTable.Get2(1990698301)}))
		{
			this.UpdateViewSize();
		}
		if (propertyNameCollection.Contains(new object[]{StringTable.Get2(1990698184)}))
		{
			// The action dialog opens only when the cache holds a selected cell, after
			// light-dismiss dialogs are cleared.
			if (MapViewCache.Instance.SelectedMapCell != null)
			{
				UIDialog.ClearLightDismissDialogs();
				GameHost.GUI.Dialog.MapActionDialog.Show(null);
			}
		}
	}

	protected override void _DisposeInternal()
	{
		// The player handler is removed first, because Player.Current outlives this panel.
		Player.Current.PropertyChanged -= new PropertyChangedEventHandler(this.OnPlayerPropertyChanged);
		ReferenceUtil.DestroyAndClear<MapLayer>(ref this.mapLayer);
		ReferenceUtil.DestroyAndClear<HighlightOverlay>(ref this.highlightOverlay);
		ReferenceUtil.DestroyAndClear<CommandPanel>(ref this.commandPanel);
		if (this.armyController != null)
		{
			// The handler is detached before the controller is destroyed, so teardown cannot call
			// back into this panel.
			this.armyController.PropertyChanged -= new PropertyChangedEventHandler(this.OnControllerPropertyChanged);
			ReferenceUtil.DestroyAndClear<ArmyController>(ref this.armyController);
		}
	}

	private static void OnZoomOutClick(GameObject btn)
	{
		ContinentNavigator.gnz(Continent.Current);
	}

	private static void OnHomeClick(GameObject btn)
	{
		// The target is the center of the player's continent cell. For example, with fga 3 and a
		// tile size of 32, x is 3.5 × 32 = 112.
		MapTileInfo info = MapTileInfo.Find(16, 1);
		SH.Scene.MainScene.SendArmyToCoords(ContinentRegistry.Current.MapContinent, new UnityEngine.Vector2(((float)Player.Current.Continent.fga + 0.5f) * (float)info.size, ((float)Player.Current.Continent.fgb + 0.5f) * (float)info.size));
	}

	private void OnPanelToggled(object sender, EventArgs e)
	{
		// The HUD fades out when khk is true and fades back in otherwise.
		if (this.commandPanel.khk())
		{
			MineriaExtensions.FadeOut(this.hudObject);
		}
		else
		{
			MineriaExtensions.FadeIn(this.hudObject);
		}
	}

	private GameObject rootObject;

	private GameObject panelObject;

	private GameObject hudObject;

	private GameObject overlayObject;

	private Camera mapCamera;

	private bool isShown;

	private Continent currentZone;

	private CommandPanel commandPanel;

	private MapLayer mapLayer;

	private ArmyController armyController;

	private HighlightOverlay highlightOverlay;

	private UIDialog.FullScreenEffect effect;

	private TileStyle defaultStyle;

	private TileStyle closedStyle;

	private TileStyle armyStyle;

	private TileStyle closedArmyStyle;

	private TileStyle worldMapStyle;
}
