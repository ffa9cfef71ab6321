using System;
using Mineria.Data;
using Mineria.HumanInput;
using SH.Model;
using UnityEngine;

/// <summary>
/// World-map camera. A drag pans the map, a tap selects the cell under it. GridPosition is the
/// map cell at the screen centre and ViewRect the cells the camera shows around it.
/// </summary>
public sealed class ArmyController : ObservableEntity
{
	public ArmyController(GameObject panel, Camera camera, Transform layer)
	{
		this.panelObject = panel;
		this.mapCamera = camera;
		this.layer = layer;
		this.isEnabled = true;
		TouchGestureListener.RegisterDragHandler(1, this.OnDrag);
		TouchGestureListener.RegisterTapHandler(1, this.OnTap);
		this.UpdateViewRect();
	}

	public bool IsEnabled
	{
		get { return this.isEnabled; }
		set { this.isEnabled = value; }
	}

	public Vector2 GridPosition
	{
		get { return this.gridPosition; }
		set
		{
			this.gridPosition = value;
			// Moves the camera rig so that the ground point at the screen centre is the new
			// position.
			Vector2 center = CoordinateConverter.WorldToTileFloat(CoordinateConverter.ScreenCenter(this.mapCamera));
			this.panelObject.transform.position += CoordinateConverter.TileToWorld(value) - CoordinateConverter.TileToWorld(center);
			this.UpdateViewRect();
			this._NotifyPropertyChanged(StringTable.Get2(1990698286));
		}
	}

	public Rectangle ViewRect
	{
		get { return this.viewRect; }
	}

	public Vector2 SelectedGrid
	{
		get { return this.selectedGrid; }
		set
		{
			this.selectedGrid = value;
			MapViewCache.Instance.SelectCellAt(value);
			this._NotifyPropertyChanged(StringTable.Get2(1990698184));
		}
	}

	public MapCell SelectedMapCell
	{
		get { return MapViewCache.Instance.SelectedMapCell; }
		set
		{
			// A cell chosen from elsewhere (a jump to coordinates) also brings the map to it.
			if (value != null)
			{
				this.GridPosition = value.CenterMapLocation;
			}
			MapViewCache.Instance.SelectedMapCell = value;
			this._NotifyPropertyChanged(StringTable.Get2(1990698184));
		}
	}

	public bool ShowAttackArea
	{
		get { return this.showAttackArea; }
		set { this.showAttackArea = value; }
	}

	public bool ShowTeleportArea
	{
		get { return this.showTeleportArea; }
		set { this.showTeleportArea = value; }
	}

	/// <summary>
	/// Follows a marching army; null does nothing.
	/// </summary>
	public void MoveToArmy(Army army)
	{
		if (army != null)
		{
			this.GridPosition = army.CurrentDisplayLocation;
		}
	}

	/// <summary>
	/// Centres the map on the army and selects it.
	/// </summary>
	public void dmi(Army army)
	{
		this.MoveToArmy(army);
		MapViewCache.Instance.SelectArmy(army);
		this._NotifyPropertyChanged(StringTable.Get2(1990698184));
	}

	/// <summary>
	/// The rect spans the ground the camera sees, in whole cells, rounded outwards.
	/// </summary>
	private void UpdateViewRect()
	{
		Rect bounds = CoordinateConverter.ViewportBounds(this.mapCamera);
		Rectangle rect = new Rectangle
		{
			X = (long)Math.Floor(bounds.x),
			Y = (long)Math.Floor(bounds.y),
			Width = (long)Math.Ceiling(bounds.width) + 1L,
			Height = (long)Math.Ceiling(bounds.height) + 1L
		};
		if (!rect.Equals(this.viewRect))
		{
			this.viewRect = rect;
			this._NotifyPropertyChanged(StringTable.Get2(1990698203));
		}
	}

	private bool OnDrag(TouchGesturePhase phase, Vector3 fromPos, Vector3 toPos)
	{
		if (this.isEnabled)
		{
			// fromPos is where the drag started, so the move is counted from the position then.
			if (phase == TouchGesturePhase.Start)
			{
				this.dragStart = this.gridPosition;
			}
			Vector2 from = CoordinateConverter.ScreenToTileIndex(this.mapCamera, fromPos);
			Vector2 to = CoordinateConverter.ScreenToTileIndex(this.mapCamera, toPos);
			this.GridPosition = this.dragStart + (from - to);
		}
		return this.isEnabled;
	}

	private bool OnTap(Vector3 pos)
	{
		if (this.isEnabled)
		{
			this.SelectedGrid = CoordinateConverter.ScreenToTileIndex(this.mapCamera, pos);
		}
		return this.isEnabled;
	}

	protected override void _DisposeInternal()
	{
		TouchGestureListener.UnregisterDragHandler(this.OnDrag);
		TouchGestureListener.UnregisterTapHandler(this.OnTap);
		base._DisposeInternal();
	}

	private GameObject panelObject;

	private Camera mapCamera;

	private Transform layer;

	private bool isEnabled;

	private Vector2 gridPosition;

	private Vector2 selectedGrid;

	private Vector2 dragStart;

	private Rectangle viewRect = new Rectangle();

	private bool showAttackArea;

	private bool showTeleportArea;
}
