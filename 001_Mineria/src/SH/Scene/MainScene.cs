/*
 * Hosts the city view and the world map in one scene and switches between them with toolbar
 * buttons. Start picks a tutorial or a normal setup, builds the shared CityScene and
 * WorldMapPanel, and when no loading bar is showing applies any saved view state at once;
 * otherwise FinishLoading applies it. The static instance lets other screens steer the map through
 * the static helpers, which do nothing while no scene is live. The static pendingParam carries a
 * ViewState across scene loads, and ResolveMapScene uses it once and then clears it. Badge counts
 * and invasion alerts follow player events that are subscribed in setup and removed in
 * _DisposeInternal.
 */
using Mineria.Audio;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Control;
using SH.Model;
using System;
using System.ComponentModel;
using UnityEngine;

namespace SH.Scene
{
    public sealed partial class MainScene : BaseScene, ILoadingProgress, UIDialog.IFullScreenEffect
    {
        public GameObject CityRoot;

        public GameObject CityCamera;

        public GameObject MapRoot;

        public GameObject MapCamera;

        public Material MapHomelandTile;

        public Material MapWarzoneTile;

        public Material GridTile;

        public Material CityGridOverlay;


        /// <summary>
        /// Created in both setup paths and destroyed in _DisposeInternal; ShowCityMap and
        /// ShowWorldMap toggle it against mapScene.
        /// </summary>
        private CityScene cityScene;

        /// <summary>
        /// The world map panel that all static map helpers forward to; if it is null, those helpers
        /// do nothing.
        /// </summary>
        private WorldMapPanel mapScene;

        /// <summary>
        /// Holds the live ViewState; ShowCityMap and ShowWorldMap write its mode, and Execute hands
        /// that state to pendingParam.
        /// </summary>
        private MainScene.SceneContext sceneContext;

        private VariantPrefabHolder prefabHolder;

        /// <summary>
        /// Shown while the player has at least one invading army, as set in
        /// OnInvadingArmiesChanged.
        /// </summary>
        private GameObject invadingBanner;

        private InfoCardListManager infoCardListManager;

        /// <summary>
        /// Static so that it outlives this scene instance; ResolveMapScene uses it once and sets it
        /// back to null, and the tutorial setup drops it without using it.
        /// </summary>
        private static MainScene.ViewState pendingParam;

        /// <summary>
        /// Set in Start and cleared first thing in _DisposeInternal, so the static helpers stop
        /// acting as soon as teardown begins.
        /// </summary>
        private static MainScene instance;

        private FullScreenEffect effects;

        private GameObject cityButton;

        private GameObject worldMapButton;

        private GameObject lordButton;

        private GameObject inventoryButton;

        private OwnerPanel ownerPanel;

        private EffectIconView menuAlert;

        private EffectIconView lordAlert;

        private EffectIconView inventoryAlert;

        private AnimatedAlphaWidget invadingAlert;

        private MaintenanceNotice maintenanceNotice;

        /// <summary>
        /// Filled by SelectContinentAt and used by NextPositionInfoIconClick; it stays (0,0) until
        /// a valid continent is chosen.
        /// </summary>
        private Vector2 desiredMapLocation;

        /// <summary>
        /// Returns (-1,-1) when there is no live scene or map, so callers can tell "no map" apart
        /// from a real grid position.
        /// </summary>
        public static Vector2 GetMapCenter()
        {
            Vector2 result = Vector2.one * -1f;
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                result = MainScene.instance.mapScene.GetGridPosition();
            }
            return result;
        }

        /// <summary>
        /// Reads the attack-area display flag of the map; false when no map exists.
        /// </summary>
        public static bool IsMapInteractive()
        {
            bool result = false;
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                result = MainScene.instance.mapScene.GetShowAttackArea();
            }
            return result;
        }

        public static void SetMapInteractive(bool value)
        {
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                MainScene.instance.mapScene.SetShowAttackArea(value);
            }
        }

        /// <summary>
        /// Reads the teleport-area display flag of the map; false when no map exists.
        /// </summary>
        public static bool IsMapSelectionLocked()
        {
            bool result = false;
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                result = MainScene.instance.mapScene.GetShowTeleportArea();
            }
            return result;
        }

        public static void SetMapSelectionLocked(bool value)
        {
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                MainScene.instance.mapScene.SetShowTeleportArea(value);
            }
        }

        public static void RefreshMapView()
        {
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                MainScene.instance.mapScene.Refresh();
            }
        }

        /// <summary>
        /// Selects the cell at coords on the given continent and then always switches to the world
        /// map, which clears open dialogs and changes the music.
        /// </summary>
        public static void SendArmyToCoords(Continent continent, Vector2 coords)
        {
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                MainScene.instance.mapScene.SetSelectedCell(continent.GetCell(coords));
                MainScene.instance.ShowWorldMap();
            }
        }

        /// <summary>
        /// Focuses the army first and switches views only when the map is hidden, so an open map
        /// keeps its dialogs and music.
        /// </summary>
        public static void SelectArmy(Army army)
        {
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                MainScene.instance.mapScene.ShowArmy(army);
                if (!MainScene.instance.mapScene.IsShown())
                {
                    MainScene.instance.ShowWorldMap();
                }
            }
        }

        /// <summary>
        /// With the map already open, only the selected cell changes; otherwise SendArmyToCoords
        /// also opens the map.
        /// </summary>
        public static void QueueArmyMove(Continent continent, Vector2 coords)
        {
            if (MainScene.instance != null && MainScene.instance.mapScene != null)
            {
                if (MainScene.instance.mapScene.IsShown())
                {
                    MainScene.instance.mapScene.SetSelectedCell(continent.GetCell(coords));
                }
                else
                {
                    MainScene.SendArmyToCoords(continent, coords);
                }
            }
        }

        /// <summary>
        /// Changes only the target of the live state, not its mode, so it takes effect later only
        /// if the state is in map mode when it is handed to pendingParam.
        /// </summary>
        public static void SetPendingMapTarget(Vector2 target)
        {
            if (MainScene.instance != null && MainScene.instance.sceneContext != null)
            {
                MainScene.instance.sceneContext.state.target = target;
            }
        }

        public static void SelectContinentAt(Vector2 location)
        {
            if (MainScene.instance != null)
            {
                // Coordinates are truncated to int, so (3.7, 5.2) looks up continent (3, 5); a
                // missing or system continent leaves desiredMapLocation unchanged.
                Continent continent = ContinentRegistry.Current.GetContinent((int)location.x, (int)location.y);
                if (continent != null && !continent.IsSystemContinent)
                {
                    MainScene.instance.desiredMapLocation = location;
                }
            }
        }

        public static void SetPendingHomelandFocus(bool focus)
        {
            if (MainScene.instance != null)
            {
                // pendingParam now refers to the same ViewState object as the live context, not a
                // copy, so setting focusHomeland below also changes the live state.
                MainScene.pendingParam = MainScene.instance.sceneContext.state;
                MainScene.pendingParam.focusHomeland = focus;
            }
        }

        /// <summary>
        /// Looks up the FullScreenEffect on first use and caches it; while none is found, each call
        /// searches again.
        /// </summary>
        protected FullScreenEffect GetFullScreenEffect()
        {
            if (effects == null)
            {
                effects = UnityEngine.Object.FindObjectOfType<FullScreenEffect>();
            }

            return effects;
        }

        public UIDialog.FullScreenEffect Effect
        {
            get
            {
                return this.GetFullScreenEffect().Effect;
            }
            set
            {
                // The map panel gets the same effect so both views stay in step.
                this.GetFullScreenEffect().Effect = value;
                if (mapScene != null)
                {
                    mapScene.Effect = value;
                }
            }
        }

        /// <summary>
        /// Called when loading ends: a normal player gets the saved view state applied, while a
        /// tutorial player (or no player) gets the city intro dialog instead.
        /// </summary>
        public void FinishLoading()
        {
            this.HideLoading();
            if (Player.Current != null && !Player.Current.Continent.IsTutorial)
            {
                this.ResolveMapScene();
            }
            else
            {
                CityIntroDialog.Show(this.cityScene, this.mapScene, this.FindChildByName(StringTable.Get2(1990697011)));
            }
        }

        /// <summary>
        /// The loading bar is looked up on every access; without one, reads give 0 and writes are
        /// ignored.
        /// </summary>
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

        /// <summary>
        /// Setup order matters: instance and sceneContext must exist before the context is
        /// registered below, and before any static helper can reach them.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            MainScene.instance = this;
            MainScene.instance.sceneContext = new MainScene.SceneContext();
            DialogRoot.HomelandPrototype = this.GridTile;
            DialogRoot.VisitHistoryInstantiator(this.FindChildByName(StringTable.Get2(1990683852)));
            // The context is registered as an IExecutable, and its Execute saves the current view
            // state into pendingParam.
            DialogRoot.VisitHistoryInstantiator((IExecutable)this.sceneContext);
            // A missing player takes the tutorial path as well.
            if (Player.Current != null && !Player.Current.Continent.IsTutorial)
            {
                this.ResolveCityScene();
            }
            else
            {
                this.ResolveTutorialScene();
            }
        }

        /// <summary>
        /// Normal setup: it sends the startup requests, finds the toolbar controls and wires them,
        /// builds both views, subscribes to player events, and applies saved view state unless a
        /// loading bar is showing.
        /// </summary>
        private void ResolveCityScene()
        {
            Player.Current.RequestCityCount();
            // Strictly greater: with a minimum of 5, a level 6 city hall sends the request and a
            // level 5 one does not.
            if (Player.Current.MainCity.CityHall.Level > GameConfig.Current.MinDragonBallAlertLevel)
            {
                Player.Current.RequestDragonBall();
            }
            // Both chat logs are emptied before the faction channel history is requested, so
            // earlier entries do not mix with the new history.
            ChatLogs.WorldChat.Clear();
            ChatLogs.GuildChatOrigin.Clear();
            ChatHistoryHandler chatHistoryHandler = new ChatHistoryHandler();
            GameObject sceneRoot;
            ChatHistoryRequest chatHistoryRequest = new ChatHistoryRequest();
            chatHistoryRequest.Channel = Player.Current.FactionChatChannel;
            chatHistoryRequest.IncludeHistory = true;
            chatHistoryHandler.Send(chatHistoryRequest);
            if (Player.Current.CurrentGuild != null)
            {
                Player.Current.CurrentGuild.RequestHelpOthersInfo(true);
            }
            MapViewCache.Instance.ApplyContinentFocus();
            // Every toolbar control below is looked up under this root; a missing child name would
            // make the following calls fail.
            sceneRoot = this.FindChildByName(StringTable.Get2(1990697011));
            this.ownerPanel = new OwnerPanel(Player.Current, sceneRoot);
            // Each badge is the same-named child under its button; UpdateResourceIndicators sets
            // the counts.
            this.menuAlert = new EffectIconView(sceneRoot.GetChild(new object[]
            {
                StringTable.Get2(1990684449),
                StringTable.Get2(1990712244)
            }));
            this.lordAlert = new EffectIconView(sceneRoot.GetChild(new object[]
            {
                StringTable.Get2(1990678558),
                StringTable.Get2(1990712244)
            }));
            this.inventoryAlert = new EffectIconView(sceneRoot.GetChild(new object[]
            {
                StringTable.Get2(1990712622),
                StringTable.Get2(1990712244)
            }));
            // These two lookups start from the scene object itself, not from sceneRoot.
            this.infoCardListManager = new InfoCardListManager(this.GetChild(new object[]
            {
                StringTable.Get2(1990684467)
            }));
            this.invadingBanner = this.GetChild(new object[]
            {
                StringTable.Get2(1990679481)
            });
            this.inventoryButton = sceneRoot.GetChild(StringTable.Get2(1990712622));
            this.inventoryButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(MainScene.InventoryButtonClick);
            this.lordButton = sceneRoot.GetChild(StringTable.Get2(1990678558));
            this.lordButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.LordButtonClick);
            this.GetEventListener(StringTable.Get2(1990684449)).onClick = new UIEventListener.VoidDelegate(this.MenuButtonClick);
            this.worldMapButton = sceneRoot.GetChild(StringTable.Get2(1990679001));
            this.worldMapButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(MainScene.WorldMapButtonClick);
            this.cityButton = sceneRoot.GetChild(StringTable.Get2(1990665418));
            this.cityButton.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.CityButtonClick);
            sceneRoot.GetChild(new object[]
            {
                StringTable.Get2(1990698124),
                StringTable.Get2(1990684377)
            }).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.HomeButtonClick);
            sceneRoot.GetChild(new object[]
            {
                StringTable.Get2(1990698124),
                StringTable.Get2(1990684399)
            }).GetEventListener().onClick = new UIEventListener.VoidDelegate(this.NextPositionInfoIconClick);
            // This scene is passed to CityScene as the loading-progress target only while the
            // loading bar is showing; otherwise null is passed.
            this.cityScene = new CityScene(this.CityRoot, this.CityCamera, base.gameObject, this.CityGridOverlay, (!this.IsLoadingVisible) ? null : this);
            this.mapScene = new WorldMapPanel(this.MapRoot, this.MapCamera, this.MapHomelandTile, this.MapWarzoneTile, base.gameObject);
            // These subscriptions exist only on this path and are removed in _DisposeInternal.
            Player.Current.Counts.PropertyChanged += new PropertyChangedEventHandler(this.OnCountsChanged);
            IconCatalog.Current.AddChangeHandler(new EventHandler(this.OnCatalogChanged));
            this.UpdateResourceIndicators();
            UiRefresh.UpdateAnchorsRecursive(base.gameObject, UIRect.AnchorUpdate.OnEnable);
            AudioManager.PlayMusic(StringTable.Get2(1990720456));
            ReferenceUtil.DestroyAndClear<VariantPrefabHolder>(ref this.prefabHolder);
            this.ownerPanel.GetInvasionAlert().GetEventListener().onClick = new UIEventListener.VoidDelegate(MainScene.OnInvadingInfoIconClicked);
            this.invadingAlert = new AnimatedAlphaWidget(sceneRoot.GetChild(new object[]
            {
                StringTable.Get2(1990677096),
                StringTable.Get2(1990684406)
            }));
            this.maintenanceNotice = new MaintenanceNotice(sceneRoot.GetChild("MaintenanceNotice"));
            // From here on, each change to the invading-armies list updates the alert and the
            // banner.
            Player.Current.Report.InvadingArmies.CollectionChanged += new EventHandler<CollectionChangedEventArgs>(this.OnInvadingArmiesChanged);
            // With a loading bar showing, ResolveMapScene waits for FinishLoading.
            if (!this.IsLoadingVisible)
            {
                this.ResolveMapScene();
            }
        }

        /// <summary>
        /// Applies the saved view state once: mode 1 moves the map to the saved target and opens
        /// it, and focusHomeland opens the shop dialog. Mode 0 keeps the city view.
        /// </summary>
        private void ResolveMapScene()
        {
            if (MainScene.pendingParam != null)
            {
                if (MainScene.pendingParam.mode == 1)
                {
                    MainScene.instance.mapScene.SetGridPosition(MainScene.pendingParam.target);
                    MainScene.instance.ShowWorldMap();
                }
                if (MainScene.pendingParam.focusHomeland)
                {
                    ShopDialog.OpenBlueDialog();
                }
                // Cleared so that a later load or FinishLoading does not apply the same state
                // again.
                MainScene.pendingParam = null;
            }
        }

        /// <summary>
        /// Each badge is checked for null because the tutorial setup never creates them.
        /// </summary>
        private void UpdateResourceIndicators()
        {
            if (this.menuAlert != null)
            {
                this.menuAlert.SetCount(Player.Current.Counts.TotalCount);
            }
            if (this.lordAlert != null)
            {
                this.lordAlert.SetCount(IconCatalog.Current.GetCityCount(Player.Current.MainCity));
            }
            if (this.inventoryAlert != null)
            {
                this.inventoryAlert.SetCount(IconCatalog.Current.GetPlayerCount(Player.Current));
            }
        }

        private void OnCountsChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateResourceIndicators();
        }

        private void OnCatalogChanged(object sender, EventArgs e)
        {
            this.UpdateResourceIndicators();
        }

        /// <summary>
        /// Runs on every list change: the alert and the banner show while the count is above 0, so
        /// removing the last army hides both.
        /// </summary>
        private void OnInvadingArmiesChanged(object sender, CollectionChangedEventArgs a)
        {
            this.ownerPanel.GetInvasionAlert().SetActive(Player.Current.Report.InvadingArmies.Count > 0);
            this.invadingBanner.SetActive(Player.Current.Report.InvadingArmies.Count > 0);
            // On an add, only the first new army with a target gets a message box, then the loop
            // breaks, so three armies added at once give one box.
            if (a.Action == NotifyCollectionChangedAction.Add && a.NewItems != null)
            {
                for (int i = 0; i < a.NewItems.Count; i++)
                {
                    // A fresh ArmyAlert per message keeps the army for the observer that runs when
                    // the box closes.
                    MainScene.ArmyAlert alert = new MainScene.ArmyAlert();
                    alert.army = a.NewItems[i] as Army;
                    if (alert.army != null && alert.army.Target != null)
                    {
                        // Your own target shows its name with region; any other target shows its
                        // coordinates and uses the enemy-attack observer.
                        if (alert.army.Target.IsOwnedBy(Player.Current))
                        {
                            MessageBox.Show(TimeFormatter.FormatLocalized(StringTable.Get2(1990679372), new object[]
                            {
                                alert.army.Target.NameWithRegion
                            })).SetObserver(new Action(alert.ShowOwnCityAttack));
                        }
                        else
                        {
                            MessageBox.Show(TimeFormatter.FormatLocalized(StringTable.Get2(1990673690), new object[]
                            {
                                alert.army.Target.Coords
                            })).SetObserver(new Action(alert.ShowEnemyAttack));
                        }
                        break;
                    }
                }
            }
        }

        internal void RequestCityView()
        {
            this.ShowCityMap();
        }

        /// <summary>
        /// Clears dialogs, hides the map, shows the city and sets mode 0; the city button is hidden
        /// while the lord and inventory buttons are shown, the reverse of ShowWorldMap.
        /// </summary>
        private void ShowCityMap()
        {
            UIDialog.ClearAllDialogs();
            this.mapScene.SetShown(false);
            this.worldMapButton.SetActive(true);
            this.cityScene.Active(true);
            this.cityButton.SetActive(false);
            this.lordButton.SetActive(true);
            this.inventoryButton.SetActive(true);
            this.sceneContext.state.mode = 0;
            AudioManager.PlayMusic(StringTable.Get2(1990720456));
        }

        /// <summary>
        /// Also hides the chat tab, hides the lord and inventory buttons and sets mode 1, so a
        /// saved state reopens the map.
        /// </summary>
        private void ShowWorldMap()
        {
            SceneServices.Get().HideChatTab();
            UIDialog.ClearAllDialogs();
            this.cityScene.Active(false);
            this.cityButton.SetActive(true);
            this.mapScene.SetShown(true);
            this.worldMapButton.SetActive(false);
            this.lordButton.SetActive(false);
            this.inventoryButton.SetActive(false);
            this.sceneContext.state.mode = 1;
            AudioManager.PlayMusic(StringTable.Get2(1990678989));
        }

        /// <summary>
        /// Tutorial setup: it builds only the views and the owner panel, with no toolbar wiring or
        /// event subscriptions, and drops any pending state so it is never applied.
        /// </summary>
        private void ResolveTutorialScene()
        {
            GameObject sceneRoot = this.FindChildByName(StringTable.Get2(1990697011));
            this.infoCardListManager = new InfoCardListManager(this.GetChild(new object[]
            {
                StringTable.Get2(1990684467)
            }));
            this.ownerPanel = new OwnerPanel(Player.Current, sceneRoot);
            this.cityScene = new CityScene(this.CityRoot, this.CityCamera, base.gameObject, this.CityGridOverlay, (!this.IsLoadingVisible) ? null : this);
            this.mapScene = new WorldMapPanel(this.MapRoot, this.MapCamera, this.MapHomelandTile, this.MapWarzoneTile, base.gameObject);
            MainScene.pendingParam = null;
            // If a loading bar is showing, FinishLoading shows the intro instead.
            if (!this.IsLoadingVisible)
            {
                CityIntroDialog.Show(this.cityScene, this.mapScene, sceneRoot);
            }
        }

        /// <summary>
        /// The static instance is cleared first, and the player events are unsubscribed only when a
        /// player still exists; then owned objects are destroyed and their fields cleared.
        /// </summary>
        protected override void _DisposeInternal()
        {
            MainScene.instance = null;
            if (Player.Current != null)
            {
                Player.Current.Counts.PropertyChanged -= new PropertyChangedEventHandler(this.OnCountsChanged);
                Player.Current.Report.InvadingArmies.CollectionChanged -= new EventHandler<CollectionChangedEventArgs>(this.OnInvadingArmiesChanged);
            }
            IconCatalog.Current.RemoveChangeHandler(new EventHandler(this.OnCatalogChanged));
            ReferenceUtil.DestroyAndClear<InfoCardListManager>(ref this.infoCardListManager);
            ReferenceUtil.DestroyAndClear<AnimatedAlphaWidget>(ref this.invadingAlert);
            ReferenceUtil.DestroyAndClear<MaintenanceNotice>(ref this.maintenanceNotice);
            ReferenceUtil.DestroyAndClear<VariantPrefabHolder>(ref this.prefabHolder);
            ReferenceUtil.DestroyAndClear<EffectIconView>(ref this.menuAlert);
            ReferenceUtil.DestroyAndClear<EffectIconView>(ref this.lordAlert);
            ReferenceUtil.DestroyAndClear<EffectIconView>(ref this.inventoryAlert);
            ReferenceUtil.DestroyAndClear<OwnerPanel>(ref this.ownerPanel);
            ReferenceUtil.DestroyAndClear<CityScene>(ref this.cityScene);
            ReferenceUtil.DestroyAndClear<WorldMapPanel>(ref this.mapScene);
            base._DisposeInternal();
        }

        private static void InventoryButtonClick(GameObject go)
        {
            InventoryDialog.ShowFullScreen();
        }

        private void LordButtonClick(GameObject go)
        {
            // The first argument depends on whether the city view is active.
            LordActionDialog.OpenFullScreen((!this.cityScene.Active()) ? 248 : 255, (LordInfo)null);
        }

        /// <summary>
        /// The badges are refreshed when the main menu closes, because counts may have changed
        /// while it was open.
        /// </summary>
        private void MenuButtonClick(GameObject go)
        {
            MainMenuDialog.CreateRedDialog().OnDialogClosed += new UIDialog.OnDialogClosedHandler(this.OnDialogClosed);
        }

        /// <summary>
        /// Opens the map on the main city's cell, using its Region and City as the x and y
        /// coordinates.
        /// </summary>
        private static void WorldMapButtonClick(GameObject go)
        {
            MainScene.SendArmyToCoords(Player.Current.MainCity.Continent, new Vector2((float)Player.Current.MainCity.Region, (float)Player.Current.MainCity.City));
        }

        /// <summary>
        /// The map is moved to the main city while the city view is shown, so the next map open
        /// starts there.
        /// </summary>
        private void CityButtonClick(GameObject go)
        {
            this.ShowCityMap();
            this.mapScene.SetGridPosition(Player.Current.MainCity.MapLocation);
        }

        private void HomeButtonClick(GameObject go)
        {
            this.ShowCityMap();
            this.mapScene.SetGridPosition(Player.Current.MainCity.MapLocation);
        }

        /// <summary>
        /// Jumps to the location stored by SelectContinentAt, or to (0,0) if none was stored.
        /// </summary>
        private void NextPositionInfoIconClick(GameObject go)
        {
            this.mapScene.SetGridPosition(this.desiredMapLocation);
            this.ShowWorldMap();
        }

        private static void OnInvadingInfoIconClicked(GameObject go)
        {
            ArmyView.TargetInvadingInfoPopup(Player.Current);
        }

        /// <summary>
        /// The menu can close after the scene is disposed, and the badge views are gone by then.
        /// </summary>
        private void OnDialogClosed(UIDialog a)
        {
            if (!this._isDisposed)
            {
                this.UpdateResourceIndicators();
            }
        }

        private sealed partial class ArmyAlert
        {
            /// <summary>
            /// The army this alert refers to, set before the message box is shown.
            /// </summary>
            internal Army army;
        }

        /// <summary>
        /// Hands the live view state to the static pendingParam when executed; the state is shared
        /// by reference, not copied.
        /// </summary>
        private sealed class SceneContext : IExecutable
        {
            public MainScene.ViewState state;

            public SceneContext()
            {
                this.state = new MainScene.ViewState();
            }

            public void Execute()
            {
                MainScene.pendingParam = this.state;
            }
        }

        /// <summary>
        /// mode is 0 for the city and 1 for the world map; target is a map grid position;
        /// focusHomeland asks ResolveMapScene to open the shop dialog.
        /// </summary>
        private sealed class ViewState
        {
            public int mode;

            public Vector2 target;

            public bool focusHomeland;
        }
    }
}
