/*
 * Turns battle touch gestures into unit selection, attack orders and troop deployment, using
 * handlers that the constructor registers with TouchGestureListener and that dispose removes. With
 * micro control on, a drag draws a lasso, and ProcessAreaSelectionForTroops turns its points into
 * a selection. Otherwise a drag starts a timer loop in CastingForMouseType that, once a steady
 * hold is recognised, keeps calling CastForMouseType. A tap either orders the selected units to
 * attack an enemy or deploys a troop. The _isCasting flags are shared by the drag, tap and timer
 * paths.
 */
using System;
using System.Collections.Generic;
using Mineria.Audio;
using Mineria.Data;
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Utils;
using SH.GUI;
using SH.Model;
using UnityEngine;

public sealed class BattleSelectionController : Mineria.Data.ObservableEntity
{
	/// <summary>
	/// Player's side tag: it is compared with each unit's UnitTag, sent in deploy commands, and
	/// picks the tap action.
	/// </summary>
	private int _type;

	private IBattleContext _context;

	private UnitSelectionView _view;

	private Camera _mainCamera;

	private LineRenderer _wall;

	/// <summary>
	/// World-space lasso points; while the list is non-empty, HandleDrag stays in lasso mode until
	/// Stop.
	/// </summary>
	private List<Vector3> _points;

	private System.Random _random;

	/// <summary>
	/// Set by a non-lasso drag Start; cleared when the hold is cancelled or the drag ends.
	/// </summary>
	private bool _isCasting;

	private bool _isCastingPress;

	/// <summary>
	/// Lets the no-troops and field-full toasts show once per hold; taps and drag Start or Stop
	/// re-arm it.
	/// </summary>
	private bool _isCastingAlready;

	private DateTime _castStart;

	private Vector3 _castStartPosXForFloatingFiredWithMouseTypeUsage;

	private Vector3 _castCurrentPosXForFloatingFiredWithMouseTypeUsage;

	private Troop _selectedTroop;

	private bool _enableMicroControl;

	public Troop SelectedTroop
	{
		get
		{
			return _selectedTroop;
		}
		set
		{
			// Picking a troop to deploy clears the lasso selection.
			_selectedTroop = value;
			foreach (SelectableUnit unit in _view.GetArmies())
			{
				unit.GetArmyUnitInfo().IsSelected = false;
			}
		}
	}

	public bool EnableMicroControl
	{
		get
		{
			return _enableMicroControl;
		}
		set
		{
			_enableMicroControl = value;
		}
	}

	public BattleSelectionController(IBattleContext context, UnitSelectionView view, PlayerCity city, LineRenderer wall, int type, Camera camera)
	{
		_type = type;
		_context = context;
		_mainCamera = camera;
		_view = view;
		_wall = wall;
		_points = new List<Vector3>();
		_random = new System.Random();
		TouchGestureListener.RegisterDragHandler(10, HandleDrag);
		TouchGestureListener.RegisterTapHandler(10, HandleTap);
	}

	protected override void _DisposeInternal()
	{
		TouchGestureListener.UnregisterDragHandler(HandleDrag);
		TouchGestureListener.UnregisterTapHandler(HandleTap);
		_context = null;
		_view = null;
		_wall = null;
		base._DisposeInternal();
	}

	private void ProcessAreaSelectionForTroops()
	{
		// Lassos of three or fewer points leave the selection unchanged.
		if (_points.Count <= 3)
		{
			return;
		}
		Vector2[] array = new Vector2[_points.Count];
		for (int i = 0; i < _points.Count; i++)
		{
			array[i] = _mainCamera.WorldToScreenPoint(_points[i]);
		}
		foreach (SelectableUnit unit in _view.GetArmies())
		{
			IUnitState nodeInfo = unit.GetArmyUnitInfo() as IUnitState;
			if (nodeInfo.UnitTag == _type && !BattleCommandParser.IsBaseUnitType(unit.GetArmyUnitInfo()))
			{
				Vector2 p = _mainCamera.WorldToScreenPoint(unit.GetArmyObject().transform.position);
				// Own units outside the lasso are deselected, so each lasso replaces the
				// selection.
				unit.GetArmyUnitInfo().IsSelected = MathUtils.IsPointInPolygon(array, p);
			}
		}
	}

	private bool HandleDrag(TouchGesturePhase phase, Vector3 start, Vector3 current)
	{
		bool result = false;
		if (EnableMicroControl || _points.Count > 0)
		{
			// A drag not started in lasso mode is left for other handlers.
			if (_points.Count == 0 && phase != TouchGesturePhase.Start)
			{
				return false;
			}
			current = _mainCamera.ScreenToWorldPoint(current);
			// Moved forward by the near clip distance so the line is not clipped.
			current += _mainCamera.transform.forward * _mainCamera.nearClipPlane;
			_isCasting = false;
			_isCastingPress = false;
			switch (phase)
			{
			case TouchGesturePhase.Start:
				_points.Clear();
				_points.Add(current);
				break;
			case TouchGesturePhase.Progress:
				// Moves under 0.01 world units are dropped; each new point rebuilds the whole
				// line.
				if (Vector3.Distance(current, _points[_points.Count - 1]) > 0.01f)
				{
					_points.Add(current);
					_wall.SetWidth(0.08f, 0.08f);
					_wall.SetVertexCount(_points.Count);
					for (int j = 0; j < _points.Count; j++)
					{
						_wall.SetPosition(j, _points[j]);
					}
				}
				break;
			case TouchGesturePhase.Stop:
				_wall.SetVertexCount(0);
				ProcessAreaSelectionForTroops();
				_points.Clear();
				break;
			}
			result = true;
		}
		else
		{
			switch (phase)
			{
			case TouchGesturePhase.Start:
				_isCastingAlready = true;
				_isCasting = true;
				_isCastingPress = false;
				_castStart = DateTime.Now;
				_castStartPosXForFloatingFiredWithMouseTypeUsage = start;
				_castCurrentPosXForFloatingFiredWithMouseTypeUsage = current;
				BeginCastingForMouseType();
				break;
			case TouchGesturePhase.Progress:
				_castCurrentPosXForFloatingFiredWithMouseTypeUsage = current;
				// The drag is consumed only once a hold is recognised, so swipes still reach other
				// handlers.
				result = _isCastingPress;
				break;
			case TouchGesturePhase.Stop:
				_isCasting = false;
				_isCastingPress = false;
				_isCastingAlready = true;
				break;
			}
		}
		return result;
	}

	private void BeginCastingForMouseType()
	{
		UpdateManager.BeginInvoke(CastingForMouseType, 0.1f);
	}

	private bool HandleTap(Vector3 position)
	{
		if (_context.Engine.IsReady())
		{
			Vector2 screenPosition = CoordinateConverter.ScreenToTilePlane(_mainCamera, position);
			_isCasting = false;
			_isCastingPress = false;
			_isCastingAlready = true;
			switch (_type)
			{
			case 1:
				if (EnableMicroControl)
				{
					CastForConquestUnitType(screenPosition);
				}
				else
				{
					CastForMouseType(screenPosition);
				}
				break;
			case 2:
				CastForEveryoneType(screenPosition);
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the first non-trap base unit whose square footprint, grown by expand on each side,
	/// contains location, or null. Example: centre (10,10), size 4 and expand -1 give 9..11 on each
	/// axis, so (10.5,10) hits and (11.5,10) misses.
	/// </summary>
	private IArmyUnit GetHitItemByLocation(Dictionary<int, IUnitState> units, Vector2 location, float expand)
	{
		IArmyUnit armyUnit = null;
		foreach (IUnitState value in units.Values)
		{
			IArmyUnit armyUnit2;
			if ((armyUnit2 = (value as IArmyUnit)) != null && !armyUnit2.ArmyUnitInfo.IsTrap && BattleCommandParser.IsBaseUnitType(armyUnit2))
			{
				Fix64Point position = ((IPositioned)armyUnit2).Position;
				if ((float)position.X - (float)armyUnit2.ArmyUnitInfo.SizeInMapUnit / 2f - expand <= location.x)
				{
					Fix64Point position2 = ((IPositioned)armyUnit2).Position;
					if (location.x <= (float)position2.X + (float)armyUnit2.ArmyUnitInfo.SizeInMapUnit / 2f + expand)
					{
						Fix64Point position3 = ((IPositioned)armyUnit2).Position;
						if ((float)position3.Y - (float)armyUnit2.ArmyUnitInfo.SizeInMapUnit / 2f - expand <= location.y)
						{
							Fix64Point position4 = ((IPositioned)armyUnit2).Position;
							if (location.y <= (float)position4.Y + (float)armyUnit2.ArmyUnitInfo.SizeInMapUnit / 2f + expand)
							{
								armyUnit = armyUnit2;
								break;
							}
						}
					}
				}
			}
		}
		return armyUnit;
	}

	private void CastForConquestUnitType(Vector2 location)
	{
		// Searches the other side's units, with footprints shrunk by one on each side.
		IArmyUnit hitItemByLocation = GetHitItemByLocation(_context.Engine.GetUnits(ArmyUnit.GetOtherTag(_type)), location, -1f);
		if (hitItemByLocation != null)
		{
			bool flag = false;
			foreach (SelectableUnit unit in _view.GetArmies())
			{
				if (unit.GetArmyUnitInfo().IsSelected)
				{
					IUnitState nodeInfo = unit.GetArmyUnitInfo() as IUnitState;
					// Each selected unit gets its own attack command, sent with the context's
					// command delay.
					ArmyData value = BattleCommandParser.CreateIndexCommand((hitItemByLocation as IUnitState).UnitID);
					_context.Engine.SendCommand(nodeInfo.UnitID, value.ToJson(), _context.CommandDelay);
					flag = true;
				}
			}
			// With nothing selected the player is told to select troops; the hit effect still
			// plays.
			if (!flag)
			{
				MessageBox.ShowToast(Localization.Get("id_use_mouse_to_select_your_troops"));
			}
			_view.ShowBongExplosion(CoordinateConverter.TileToWorld((Vector2)((IPositioned)hitItemByLocation).Position));
		}
		else
		{
			_view.ShowStoneExplosion(CoordinateConverter.TileToWorld(location));
		}
	}

	private void CastForMouseType(Vector2 location)
	{
		// Only the stock and field-space failures toast; a blocked tile shows a stone effect and
		// the grid.
		if (_selectedTroop != null && _selectedTroop.Amount > 0)
		{
			if (_context.GetUnitCount(_type) < _context.MaxUnitsOnBattleField)
			{
				if (_context.CanDeployAt((int)location.x, (int)location.y))
				{
					GridCell mapUnitInfo;
					// Random.Next(-1, 1) yields -1 or 0, so the tile may shift one lower on each
					// axis; the shift is kept only if that tile is still deployable.
					int num = (int)(location.x + _random.Next(-1, 1));
					int num2 = (int)(location.y + _random.Next(-1, 1));
					if (_context.CanDeployAt(num, num2))
					{
						location.x = num;
						location.y = num2;
					}
					// Deploys at most the unit limit: with a limit of 20, 7 left sends 7, while 30
					// left sends 20 and leaves 10.
					int num3 = (int)Math.Min((long)_context.GetUnitLimit(_type), _selectedTroop.Amount);
					ArmyData addArmyRequest = BattleCommandParser.CreateTroopCommand(_selectedTroop.Type, _selectedTroop.Level, num3, _type, (int)location.x, (int)location.y);
					_context.Engine.SendCommand(addArmyRequest.ToJson(), _context.CommandDelay);
					_selectedTroop.Amount -= num3;
					_view.ShowBlueExplosion(CoordinateConverter.TileToWorld(location));
					_view.SetGridVisible(false);
					mapUnitInfo = _context.GetUnitCell(_selectedTroop.Type, _selectedTroop.Level, _type);
					if (mapUnitInfo != null && mapUnitInfo.DeploymentSound != null && !string.IsNullOrEmpty(mapUnitInfo.DeploymentSound))
					{
						AudioManager.PlaySound(mapUnitInfo.DeploymentSound);
					}
				}
				else
				{
					_view.ShowStoneExplosion(CoordinateConverter.TileToWorld(location));
					_view.SetGridVisible(true);
				}
			}
			else if (_isCastingAlready)
			{
				MessageBox.ShowToast(string.Format(Localization.Get("id_only_5_units_can_be_casted_in_the_battle_field"), _context.MaxUnitsOnBattleField));
				_isCastingAlready = false;
			}
		}
		else if (_isCastingAlready)
		{
			MessageBox.ShowToast(Localization.Get("id_no_troops_available_please_select_a_troop"));
			_isCastingAlready = false;
		}
	}

	private void CastForEveryoneType(Vector2 location)
	{
	}

	private void CastingForMouseType()
	{
		if (_isCasting && !_isCastingPress)
		{
			// A hold older than 0.3 s that moved under 10 screen units becomes a press; moving 25
			// units cancels the loop.
			if ((DateTime.Now - _castStart).TotalSeconds > 0.30000001192092896)
			{
				if (Vector2.Distance(_castStartPosXForFloatingFiredWithMouseTypeUsage, _castCurrentPosXForFloatingFiredWithMouseTypeUsage) < 10.0)
				{
					_isCastingPress = true;
				}
				else
				{
					_isCasting = (_isCastingPress = false);
				}
			}
		}
		if (_isCastingPress)
		{
			// While pressed, each tick deploys again at the latest finger position.
			CastForMouseType(CoordinateConverter.ScreenToTilePlane(_mainCamera, _castCurrentPosXForFloatingFiredWithMouseTypeUsage));
		}
		// Rescheduling ends once _isCasting is cleared by drag Stop, a tap, a lasso gesture or a
		// cancelled hold.
		if (_isCasting)
		{
			BeginCastingForMouseType();
		}
	}
}
