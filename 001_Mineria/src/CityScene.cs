using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Utils;

/// <summary>
/// The city half of the main scene: the player's city under its root, one BuildingView per
/// building, seen through the city camera; the city's resource bars, buff timers and info cards in
/// the scene's HUD. A tap on a building selects it and opens its dialog; the info cards' add slot
/// lists the buildings to construct. The city's timers run every second while the scene lives.
/// With a loading screen up, its tile layer reports the load finished once the buildings are up.
/// </summary>
public sealed class CityScene : DisposableObject, IUpdatable
{
	private const float TileUnitSize = 90f;

	private GameObject _root;
	private GameObject _camera;
	private Camera _viewCamera;
	private PlayerCity _city;
	private VariantPrefabHolder _background;
	private CameraController _cameraController;
	private ArmyRenderer _renderer;
	private TileLayer _tiles;
	private List<BuildingView> _views = new List<BuildingView>();
	private ResourceBarsPanel _resourceBars;
	private List<BuffTimerWidget> _buffTimers = new List<BuffTimerWidget>();
	private List<ConstructionItem> _infoCards = new List<ConstructionItem>();
	private List<long> _constructible = new List<long>();

	public CityScene(GameObject root, GameObject camera, GameObject scene, Material gridOverlay, ILoadingProgress progress)
	{
		_root = root;
		_camera = camera;
		_city = Player.Current.MainCity;
		_viewCamera = camera.GetChild<Camera>(StringTable.Get2(1990696991));
		_background = new VariantPrefabHolder(root, _city.Background);
		_cameraController = new CameraController(camera, _viewCamera, _background.GetPrefabInstance(), _city.Size / TileUnitSize);
		_renderer = new ArmyRenderer(_city, _viewCamera);
		_tiles = new TileLayer(_city, _views, root, progress, gridOverlay);

		GameObject hud = scene.FindChildByName(StringTable.Get2(1990697011));
		_resourceBars = new ResourceBarsPanel(_city, hud.GetChild(StringTable.Get2(1990698066)));
		// One timer per buff kind; each shows its countdown only while that buff runs.
		if (xf.Current != null && xf.Current.Units != null)
		{
			foreach (UnitData buff in xf.Current.Units)
			{
				BuffTimerWidget timer = new BuffTimerWidget(hud.GetChild(StringTable.Get2(1990698083)));
				timer.CurrentItem(buff);
				_buffTimers.Add(timer);
			}
		}
		// The info cards: the builders of the city hall and the sages of an academy, and the add
		// slot that opens the list of buildings to construct.
		GameObject cards = scene.GetChild(StringTable.Get2(1990684467));
		foreach (Building building in _city.Buildings)
		{
			if (building.Info.Type != ConstructionCategory.None)
			{
				_infoCards.Add(new ConstructionItem(cards, building.Info));
			}
		}
		ConstructionItem add = new ConstructionItem(cards, null, DateTime.MinValue, DateTime.MinValue);
		add.UIObject.GetEventListener().onClick = OnAddClicked;
		_infoCards.Add(add);

		_city.PropertyChanged += OnCityPropertyChanged;
		TouchGestureListener.RegisterTapHandler(10, OnTap);
		UpdateManager.RegisterCallback(this);
		UpdateManager.RegisterCallback(_city);
	}

	public bool Active()
	{
		return _root != null && _root.activeSelf;
	}

	public void Active(bool value)
	{
		_root.SetActive(value);
		_camera.SetActive(value);
		_cameraController.IsEnabled = value;
	}

	public void OnUpdate()
	{
		foreach (ConstructionItem card in _infoCards)
		{
			card.ExpireCheck();
		}
	}

	/// <summary>
	/// The building under the tap is selected and its dialog opens; a tap on open ground clears the
	/// selection. Taps on the city's own buttons (harvest, placement) are taken before this one.
	/// </summary>
	private bool OnTap(Vector3 position)
	{
		if (!Active())
		{
			return false;
		}
		Vector2 tile = CoordinateConverter.ScreenToTileIndex(_viewCamera, position);
		Building tapped = null;
		foreach (Building building in _city.Buildings)
		{
			if (building.BoundingBox.Contains(tile))
			{
				tapped = building;
			}
		}
		_city.SelectedBuilding = tapped;
		if (tapped != null && tapped.State != -1L)
		{
			BuildingDialog.CreateBuildingDialog(_city, tapped);
		}
		return tapped != null;
	}

	/// <summary>
	/// The construction list: every kind of building but the city hall, by name. The one picked
	/// is placed on the free plot nearest the middle of the view, where the city asks to confirm
	/// it (or refuses it, or offers to buy what it lacks).
	/// </summary>
	private void OnAddClicked(GameObject go)
	{
		List<string> names = new List<string>();
		_constructible.Clear();
		for (long kind = 1L; kind < BuildingDatabase.Current.Buildings.Length; kind++)
		{
			if (_city.GetTier(kind) > 0)
			{
				_constructible.Add(kind);
				names.Add(_city.GetRecord(kind, 1L).Name);
			}
		}
		OptionSelectDialog.ShowOptions(string.Empty, names.ToArray(), 600, 128, -1).OnDialogClosed += OnConstructionPicked;
	}

	private void OnConstructionPicked(UIDialog dialog)
	{
		int index = ((OptionSelectDialog)dialog).SelectedIndex();
		if (!IsDisposed && 0 <= index && index < _constructible.Count)
		{
			Vector2 centre = CoordinateConverter.ScreenCenterTile(_viewCamera);
			_city.TryPlaceBuilding(_constructible[index], (int)centre.x, (int)centre.y);
		}
	}

	/// <summary>
	/// The selected building's view shows the selection ring; every other view drops it. Once no
	/// placed building waits for confirmation, the one just confirmed is let go.
	/// </summary>
	private void OnCityPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		PropertyNameCollection names = new PropertyNameCollection(args);
		if (names.Contains(StringTable.Get2(1990675353)))
		{
			foreach (BuildingView view in _views)
			{
				view.SetSelected(view.GetBuilding() == _city.SelectedBuilding);
			}
		}
		if (names.Contains(StringTable.Get2(1990697916)) && !_city.HasPendingBuilding)
		{
			_city.SelectedBuilding = null;
		}
	}

	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this);
		UpdateManager.UnregisterCallback(_city);
		TouchGestureListener.UnregisterTapHandler(OnTap);
		_city.PropertyChanged -= OnCityPropertyChanged;
		for (int i = 0; i < _infoCards.Count; i++)
		{
			ConstructionItem card = _infoCards[i];
			ReferenceUtil.DestroyAndClear(ref card);
		}
		for (int i = 0; i < _buffTimers.Count; i++)
		{
			BuffTimerWidget timer = _buffTimers[i];
			ReferenceUtil.DestroyAndClear(ref timer);
		}
		ReferenceUtil.DestroyAndClear(ref _resourceBars);
		ReferenceUtil.DestroyAndClear(ref _tiles);
		ReferenceUtil.DestroyAndClear(ref _renderer);
		ReferenceUtil.DestroyAndClear(ref _cameraController);
		ReferenceUtil.DestroyAndClear(ref _background);
		_root = null;
		_camera = null;
		_city = null;
	}
}
