/*
 * Runs a Unity scene for editing village layouts. It keeps a list of layout entries, marks one as
 * selected, and builds a construction view, a building-info panel and a selected-building panel
 * around that entry. Start wires the top-bar buttons, adds one blank local layout, asks the server
 * for the village list, and one frame later selects the first entry through a coroutine. Every
 * selection change goes through SetSelectedEntry, which tears down the previous grid controller
 * and PropertyChanged subscription before attaching new ones. The scene also passes loading
 * progress to a child LoadingBar and full-screen effect changes to a FullScreenEffect it finds at
 * start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.GUI.Control;
using SH.Model;

namespace SH.Scene
{
    public sealed partial class LayoutScene : BaseScene, ILoadingProgress, UIDialog.IFullScreenEffect
    {
        /// <summary>
        /// These three inspector references are passed unchanged to each new
        /// ConstructionController.
        /// </summary>
        public GameObject ViewRoot;
        public GameObject ViewCamera;
        public Material GridOverlay;

        /// <summary>
        /// Stays null until DelayedStart runs, and becomes null again on disposal; the button
        /// handlers read its Layout directly.
        /// </summary>
        private VillageEntry            _selectedView;   // layout view model
        /// <summary>
        /// Index 0 holds the blank layout created in Start, server entries are appended after it,
        /// and GetLayoutView can insert another blank layout at index 0.
        /// </summary>
        private List<VillageEntry>      _layoutViews;    // layout view models
        private ConstructionController  _gridPlane;      // layout scene view
        private BuildingInfoPanel       _buildingTile;   // selected building info
        private SelectedBuildingPanel   _buildingView;   // selected building's view
        private UILabel                 _layoutName;     // layout name label
        private FullScreenEffect        _fullScreenEffect; // fullscreen effect

        protected VillageEntry GetSelectedEntry()
        {
            return _selectedView;
        }

        /// <summary>
        /// The order matters: both panels are cleared and the old grid controller is destroyed
        /// first, then the PropertyChanged subscription moves from the old layout to the new one,
        /// so only the selected layout drives _buildingTile. Passing null leaves no controller and
        /// empty panels. Once _isDisposed is set, the label and town-hall refresh are skipped.
        /// </summary>
        protected void SetSelectedEntry(VillageEntry value)
        {
            _buildingTile.Show(null);
            _buildingView.Show(null);
            ReferenceUtil.DestroyAndClear(ref _gridPlane);
            if (_selectedView != null)
                _selectedView.Layout.PropertyChanged -= OnSelectedLayoutPropertyChanged;

            _selectedView = value;

            if (_selectedView != null)
            {
                _selectedView.Layout.PropertyChanged += OnSelectedLayoutPropertyChanged;
                // The scene is passed as the progress sink only while the loading screen is
                // visible; otherwise the controller gets null.
                _gridPlane = new ConstructionController(ViewRoot, ViewCamera, _selectedView, GridOverlay, (IsLoadingVisible) ? this : null);
                _buildingView.Show(_selectedView.Layout);
            }
            if (!_isDisposed)
            {
                UpdateLayoutLabel();
                UpdateTownHall();
            }
        }

        public void FinishLoading()
        {
            HideLoading();
        }

        #region ILoadingProgress Members
        /// <summary>
        /// Each access looks up the first LoadingBar among the children again; with no bar, the
        /// getter returns 0 and the setter does nothing.
        /// </summary>
        public float Progress
        {
            get
            {
                var component = GetComponentInChildren<LoadingBar>();
                return (component == null) ? 0 : component.Progress;
            }
            set
            {
                var component = GetComponentInChildren<LoadingBar>();
                if (component != null)
                    component.Progress = value;
            }
        }

        /// <summary>
        /// Works like Progress: it is looked up on every access, reads 0 without a bar, and writes
        /// are dropped without a bar.
        /// </summary>
        public float Target
        {
            get
            {
                var component = GetComponentInChildren<LoadingBar>();
                return (component == null) ? 0 : component.Target;
            }
            set
            {
                var component = GetComponentInChildren<LoadingBar>();
                if (component != null)
                    component.Target = value;
            }
        }
        #endregion

        #region IFullScreenEffect Members
        /// <summary>
        /// Forwards to the FullScreenEffect located in Start, so this must not be used before Start
        /// has run.
        /// </summary>
        public UIDialog.FullScreenEffect Effect
        {
            get { return _fullScreenEffect.Effect; }
            set { _fullScreenEffect.Effect = value; }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Start finds the effect object, roots dialogs under Panel_Top, binds the buttons and
        /// panels, and then seeds and requests the layouts.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            _fullScreenEffect = FindObjectOfType<FullScreenEffect>();
            _layoutViews = new List<VillageEntry>();
            DialogRoot.SetRoot(this.FindChildByName(@"Panel_Top"));
            // Clears the main city's selected building so the scene starts with none selected.
            Player.Current.MainCity.SelectedBuilding = null;

            // The bindings pair child objects with handlers by name only: for example,
            // Label_LayoutName adds a building and Button_Delete opens the storage dialog.
            this.GetEventListener(@"Label_LayoutName").onClick = OnButtonClicked_AddBuilding;
            this.GetEventListener(@"UISprite_Icon_Party").onClick = OnButtonClicked_Party;
            this.GetEventListener(@"UISprite_Icon_World").onClick = OnButtonClicked_Details;
            this.GetEventListener(@"Button_Return").onClick = OnButtonClicked_Return;
            this.GetEventListener(@"Button_Select").onClick = OnButtonClicked_Select;
            this.GetEventListener(@"Button_Delete").onClick = OnButtonClicked_Storage;
            this.GetEventListener(@"Button_Set").onClick = OnButtonClicked_Set;

            _layoutName = this.GetChild<UILabel>(@"Button_Select", @"Label_Name");
            // The "LOADING..." text also marks an unnamed layout in UpdateLayoutLabel,
            // OnButtonClicked_Select and UpdateLayout.
            _layoutName.text = @"LOADING...";

            _buildingTile = new BuildingInfoPanel(this.GetChild(@"BuildingTile"));
            _buildingTile.Show(null);
            _buildingView = new SelectedBuildingPanel(this.GetChild(@"Panel_Right"));
            _buildingView.Show(null);

            // The blank layout is added before the request so that _layoutViews[0] exists when
            // DelayedStart runs, even if the response has not arrived yet.
            _layoutViews.Add(OnNewLayout());
            var request = new RequestBuilder();
            // The response is handled on the main thread by OnPlayerInfoReceived.
            request.Send(new VillageListRequest())
                .SetMainThreadHandler(OnPlayerInfoReceived);
            UpdateManager.BeginCoroutine(DelayedStart());
        }
        /// <summary>
        /// Waits one frame with yield null, then selects index 0, which is the blank layout.
        /// </summary>
        private IEnumerator DelayedStart()
        {
            yield return null;
            SetSelectedEntry(_layoutViews[0]);
        }
        /// <summary>
        /// SetSelectedEntry(null) drops the subscription and already destroys the grid controller,
        /// so the DestroyAndClear on _gridPlane that follows meets a cleared field.
        /// </summary>
        protected override void _DisposeInternal()
        {
            SetSelectedEntry(null);
            ReferenceUtil.DestroyAndClear(ref _gridPlane);
            ReferenceUtil.DestroyAndClear(ref _buildingTile);
            base._DisposeInternal();
        }
        #endregion

        #region Event Triggers
        /// <summary>
        /// A null Name makes this entry display as "LOADING..." and match GetLayoutView(null); its
        /// size comes from GameConfig and its background is 0.
        /// </summary>
        private VillageEntry OnNewLayout()
        {
            // Create new layout model
            return new VillageEntry
                   {
                       Layout = new PlayerCity
                                {
                                    Name = null,
                                    Size = GameConfig.Current.DefaultCitySize,
                                    Background = 0,
                                }
                   };
        }

        /// <summary>
        /// Shows the layout's name, or the placeholder when the name is empty; with no selection
        /// the label is left as it is.
        /// </summary>
        private void UpdateLayoutLabel()
        {
            if (GetSelectedEntry() != null)
                _layoutName.text = !string.IsNullOrEmpty(GetSelectedEntry().Layout.Name) ? GetSelectedEntry().Layout.Name : "LOADING...";
        }

        /// <summary>
        /// Only a change to SelectedBuilding refreshes the info tile; other property changes on the
        /// layout are ignored.
        /// </summary>
        private void OnSelectedLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propNames = new PropertyNameCollection(e);
            if (propNames.Contains("SelectedBuilding"))
                _buildingTile.Show(GetSelectedEntry().Layout.SelectedBuilding);
        }

        /// <summary>
        /// Sets the Button_Set sprite and caption for the current mode; any mode other than these
        /// two leaves the button unchanged.
        /// </summary>
        private void UpdateTownHall()
        {
            switch (GetSelectedEntry().Layout.mode)
            {
                case PlayerCity.CityMode.Minified:
                    {
                        this.GetChild<UISprite>(@"Button_Set").spriteName = @"set_minify";
                        this.GetChild<UILabel>(@"Button_Set", "Label_Name").text = "Normal";
                    }
                    break;
                case PlayerCity.CityMode.Normal:
                    {
                        this.GetChild<UISprite>(@"Button_Set").spriteName = @"set_normal";
                        this.GetChild<UILabel>(@"Button_Set", "Label_Name").text = "Button_Set";
                    }
                    break;
            }
        }

        /// <summary>
        /// Toggles between Normal and Minified, then refreshes the button to match.
        /// </summary>
        private void OnButtonClicked_Set(GameObject go)
        {
            switch (GetSelectedEntry().Layout.mode)
            {
                case PlayerCity.CityMode.Normal:
                    {
                        GetSelectedEntry().Layout.mode = PlayerCity.CityMode.Minified;
                    }
                    break;
                case PlayerCity.CityMode.Minified:
                    {
                        GetSelectedEntry().Layout.mode = PlayerCity.CityMode.Normal;
                    }
                    break;
            }
            UpdateTownHall();
        }
        /// <summary>
        /// The new building's id is the tick count of the current server time. State and level
        /// start at 1, upgrade and harvest times are set to now, and Health is filled in after the
        /// initializer from the building's own Info stats. It is placed at the free tile nearest
        /// the tile at the screen centre, with coordinates truncated to int, and resources are then
        /// clamped to storage.
        /// </summary>
        private void OnButtonClicked_AddBuilding(GameObject go)
        {
            var now = ServerClock.GetServerTime();
            var building = new Building
                           {
                               BuildingId = now.Ticks,
                               State = 1L,
                               Level = 1L,
                               UpgradeReady = now,
                               LastHarvest = now,
                               Parent = GetSelectedEntry().Layout
                           };
            building.Health = building.Info.Stats.Health;
            var camPos = CoordinateConverter.ScreenCenterTile(Camera.main);
            GetSelectedEntry().Layout.PlaceNearestFree(building, (int)camPos.x, (int)camPos.y);
            UpdateResourceStorage();
        }
        /// <summary>
        /// The names list follows the order of _layoutViews and shows the placeholder for unnamed
        /// layouts. The preselected index is the position of the current label text, which is -1 if
        /// the text is not in the list.
        /// </summary>
        private void OnButtonClicked_Select(GameObject go)
        {
            var context = new NameListContext();
            context.owner = this;
            context.names = new List<string>();
            for (int i = 0; i < _layoutViews.Count; ++i)
                context.names.Add(string.IsNullOrEmpty(_layoutViews[i].Layout.Name) ? "LOADING..." : _layoutViews[i].Layout.Name);

            var requestDialog = OptionSelectDialog.ShowOptions("Button_Select", context.names.ToArray(), 600, 120, context.names.IndexOf(_layoutName.text));
            requestDialog.OnDialogClosed += context.HandleDialogClosed;
        }
        private void OnButtonClicked_Party(GameObject go)
        {
            TroopDialog.CreateTroopDialog(GetSelectedEntry().Layout);
        }
        private void OnButtonClicked_Storage(GameObject go)
        {
            StorageDialog.CreateStorageDialog(GetSelectedEntry().Layout);
        }
        private void OnButtonClicked_Details(GameObject go)
        {
            DetailDialog.CreateDetailDialog(this);
        }
        private void OnButtonClicked_Return(GameObject go)
        {
            // Navigates away using two string-table entries.
            SceneManager.NavigateTo(StringTable.Get2(1990683766), StringTable.Get2(1990678884));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// An empty or null name matches the first entry whose name is also empty; any other name
        /// needs an exact match. With no match, an empty name creates a new blank layout at index
        /// 0, but a non-empty name returns null. For example, with [blank, "A", "B"], "B" gives the
        /// third entry, "C" gives null, and null gives the blank entry.
        /// </summary>
        private VillageEntry GetLayoutView(string layoutName)
        {
            VillageEntry result = null;
            for (int i = 0; i < _layoutViews.Count; ++i)
            {
                // Match local layout view models by name
                if (string.IsNullOrEmpty(layoutName))
                {
                    if (string.IsNullOrEmpty(_layoutViews[i].Layout.Name))
                    {
                        result = _layoutViews[i];
                        break;
                    }
                    continue;
                }
                if (layoutName == _layoutViews[i].Layout.Name)
                {
                    result = _layoutViews[i];
                    break;
                }
            }
            if (result == null && string.IsNullOrEmpty(layoutName))
            {
                result = OnNewLayout();
                _layoutViews.Insert(0, result);
            }
            return result;
        }

        /// <summary>
        /// Brings the selection in line with the label text. With the placeholder showing, it
        /// selects a blank layout when the current one is null or named. Otherwise it looks up the
        /// label's name, which can select null if no entry has that name.
        /// </summary>
        private void UpdateLayout()
        {
            if (_layoutName.text == "LOADING...")
            {
                if (GetSelectedEntry() == null || !string.IsNullOrEmpty(GetSelectedEntry().Layout.Name))
                    SetSelectedEntry(GetLayoutView(null));
            }
            else if (GetSelectedEntry() == null || _layoutName.text != GetSelectedEntry().Layout.Name)
                SetSelectedEntry(GetLayoutView(_layoutName.text));
        }

        /// <summary>
        /// Clamps each resource to its storage capacity; for example, Gold 1200 with GoldStorage
        /// 1000 becomes 1000, while values under capacity stay unchanged.
        /// </summary>
        private void UpdateResourceStorage()
        {
            if (GetSelectedEntry() != null)
            {
                GetSelectedEntry().Layout.Crystal = Math.Min(GetSelectedEntry().Layout.Crystal, GetSelectedEntry().Layout.CrystalStorage);
                GetSelectedEntry().Layout.Mithril = Math.Min(GetSelectedEntry().Layout.Mithril, GetSelectedEntry().Layout.MithrilStorage);
                GetSelectedEntry().Layout.Gold = Math.Min(GetSelectedEntry().Layout.Gold, GetSelectedEntry().Layout.GoldStorage);
            }
        }
        #endregion

        #region Event Handlers / Callbacks
        /// <summary>
        /// On success, and only if the scene is not disposed, server entries are appended after the
        /// local blank layout; a failed response changes nothing.
        /// </summary>
        private void OnPlayerInfoReceived(CellDataResponse response, Message request)
        {
            if (BaseResponse.SUCCESS(response) && !_isDisposed)
            {
                _layoutViews.AddRange(response.Entries);
                UpdateLayoutLabel();
            }
        }
        #endregion

        private sealed partial class TroopDialog : DialogBase
        {
            /// <summary>
            /// Every catalog troop first gets the label "0" and level 1, keyed by the name of its
            /// first variant and by its catalog index. The layout's own troops then overwrite these
            /// with their amount and a level of at least 1; for example, Type 2 with Amount 15 and
            /// Level 0 becomes label "15" and level 1. Dictionary.Add throws if two catalog troops
            /// share a name.
            /// </summary>
            public static TroopDialog CreateTroopDialog(PlayerCity layout)
            {
                var data = new TroopDialogData();
                data.building = layout;
                data.troopLabels = new Dictionary<string, string>();
                data.troopLevels = new Dictionary<int, int>();
                for (int i = 0; i < GameCatalog.Current.Troops.Length; ++i)
                {
                    data.troopLabels.Add(GameCatalog.Current.Troops[i][0].Name, @"0");
                    data.troopLevels.Add(i, 1);
                }

                foreach (Troop t in data.building.troops)
                {
                    data.troopLabels[Player.Current.GetCell(t.Type, 0).Name] = t.Amount.ToString();
                    data.troopLevels[t.Type] = Math.Max(1, t.Level);
                }

                var dialogBox = UIDialog.CreateDialog<TroopDialog>(DialogRoot.GetCamera(), @"Troop Compositions", data.troopLabels);
                dialogBox.OnDialogClosed += data.HandleDialogClosed;
                return dialogBox;
            }

            internal sealed partial class TroopDialogData
            {
                internal PlayerCity building;
                internal Dictionary<string, string> troopLabels;
                internal Dictionary<int, int> troopLevels;
            }
        }

        private sealed partial class NameListContext
        {
            /// <summary>
            /// Holds the names shown in the selection dialog and the scene they belong to.
            /// </summary>
            internal List<string> names;
            internal LayoutScene owner;
        }

        private sealed partial class BuildingInfoPanel : DisposableObject
        {
            private GameObject      _rootView;
            private UILabel         _nameText;
            private UILabel         _xCoordText;
            private UILabel         _zCoordText;

            private string[] _buildingNames;

            private Building _building;

            /// <summary>
            /// Finds the name and coordinate labels, binds the delete and arrow buttons, and caches
            /// the first-variant name of each building type by database index.
            /// </summary>
            public BuildingInfoPanel(GameObject view)
            {
                _rootView = view;
                _nameText = _rootView.GetChild<UILabel>(@"BuildingTile", @"LabelText");
                _xCoordText = _rootView.GetChild<UILabel>(@"XCoordFrame", @"LabelText");
                _zCoordText = _rootView.GetChild<UILabel>(@"ZCoordFrame", @"LabelText");

                _rootView.GetEventListener(@"Button_Delete_").onClick = OnDeleteClicked;
                _rootView.GetChild(@"XCoordFrame", @"BlueArrow").GetEventListener().onClick = OnXArrowClicked;
                _rootView.GetChild(@"ZCoordFrame", @"BlueArrow").GetEventListener().onClick = OnZArrowClicked;

                _buildingNames = new string[BuildingDatabase.Current.Buildings.Length];
                for (int i = 0; i < BuildingDatabase.Current.Buildings.Length; ++i)
                    _buildingNames[i] = BuildingDatabase.Current.Buildings[i][0].Name;
            }

            /// <summary>
            /// Disposal passes null to Show, the same call used to clear the panel.
            /// </summary>
            protected override void _DisposeInternal()
            {
                Show(null);
            }
        }

        private sealed partial class DetailDialog : DialogBase
        {
            internal sealed class DetailDialogData
            {
                internal Dictionary<string, string> labels;
                internal VillageEntry entry;
                internal LayoutScene owner;
            }
        }

        private sealed partial class SelectedBuildingPanel : DisposableObject
        {
            private GameObject  _rootView;
            private UILabel     _nameText;
            private PlayerCity  _layout;

            /// <summary>
            /// Keeps the panel root and its name label; the layout field is not set here.
            /// </summary>
            public SelectedBuildingPanel(GameObject view)
            {
                _rootView = view;
                _nameText = _rootView.GetChild<UILabel>("Panel_Right", @"Label_Name");
            }
            protected override void _DisposeInternal()
            {
                Show(null);
            }
        }

        private sealed partial class ConstructionController : DisposableObject
        {
            private CameraController     _camera;
            private ArmyRenderer         _armyRenderer;
            private VariantPrefabHolder  _prefabHolder;
            private TileLayer            _tileLayer;
            private AlphaOverlay         _overlay;   // lines overlay

            /// <summary>
            /// Forces the layout into Normal mode, so each new selection starts there before
            /// SetSelectedEntry refreshes the town-hall button. The view objects are built
            /// afterwards by the Construct coroutine, not inside the constructor.
            /// </summary>
            public ConstructionController(GameObject parent, GameObject cam, VillageEntry selectedView, Material grid, ILoadingProgress progress)
            {
                selectedView.Layout.mode = PlayerCity.CityMode.Normal;
                UpdateManager.BeginCoroutine(Construct(parent, cam, selectedView, grid, progress));
            }

            /// <summary>
            /// Unregisters the city size-changed handler through the tile layer before destroying
            /// the overlay, tile layer, army renderer, camera and prefab holder, in that order.
            /// </summary>
            protected override void _DisposeInternal()
            {
                _tileLayer.GetCity().RemoveSizeChangedHandler(OnCitySizeChanged);
                ReferenceUtil.DestroyAndClear(ref _overlay);
                ReferenceUtil.DestroyAndClear(ref _tileLayer);
                ReferenceUtil.DestroyAndClear(ref _armyRenderer);
                ReferenceUtil.DestroyAndClear(ref _camera);
                ReferenceUtil.DestroyAndClear(ref _prefabHolder);
            }
        }

        private sealed partial class StorageDialog : DialogBase
        {
            /// <summary>
            /// Carries the layout and the label texts used by the storage dialog.
            /// </summary>
            internal sealed class StorageDialogData
            {
                internal PlayerCity building;
                internal Dictionary<string, string> storageLabels;
            }
        }
    }
}
