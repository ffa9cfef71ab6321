using System.ComponentModel;
using Mineria.Data;
using Mineria.Utils;
using UnityEngine;

/// <summary>
/// The view of one battle unit: its prefab under the grid, moved each frame toward the unit's
/// target so that it gets there at the unit's arrival time. As IVectorPair it gives the unit's
/// world position and its target's.
/// </summary>
public sealed class SelectableUnit : DisposableObject, IVectorPair, IUpdatable
{
	public SelectableUnit(IArmyUnit unit, Transform parent, UnitSelectionView view, Vector3 offset, bool isDefender)
	{
		this.unit = unit;
		this.view = view;
		this.offset = offset;
		this.armyObject = ReferenceUtil.AddChildComponent(unit.ArmyViewInfo.PrefabPath, parent.gameObject);
		this.armyObject.transform.localScale = this.armyObject.transform.localScale * unit.ArmyViewInfo.ViewScale;
		this.armyObject.transform.localPosition = this.ToLocal(unit.Position);
		this.lastUpdate = ServerClock.GameTime();
		UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.Every0_1Second);
	}

	/// <summary>
	/// The prefab of the cell's unit, scaled, with its trails in the given colour.
	/// </summary>
	public static GameObject CreateLeadingTroopAnimPrefab(GridCell cell, Transform parent, float scale, Color trailColor)
	{
		GameObject troop = ReferenceUtil.AddChildComponent(cell.ViewInfo.PrefabPath, parent.gameObject);
		troop.transform.localScale = troop.transform.localScale * scale;
		foreach (TrailRenderer trail in troop.GetComponentsInChildren<TrailRenderer>())
		{
			if (trail.sharedMaterial != null)
			{
				trail.sharedMaterial = new Material(trail.sharedMaterial);
				trail.sharedMaterial.color = trailColor;
			}
		}
		return troop;
	}

	public IArmyUnit GetArmyUnitInfo()
	{
		return this.unit;
	}

	public GameObject GetArmyObject()
	{
		return this.armyObject;
	}

	public Vector3 StartPosition
	{
		get { return this.armyObject.transform.position; }
	}

	public Vector3 EndPosition
	{
		get { return (this.unit.Target == null) ? this.StartPosition : this.armyObject.transform.parent.TransformPoint(this.ToLocal(this.unit.Target.Position)); }
	}

	/// <summary>
	/// A walking unit covers the part of the way that its remaining time allows; any other unit
	/// stands at its position. A unit disposed during an update pass still gets that pass's call.
	/// </summary>
	public void OnUpdate()
	{
		if (IsDisposed)
			return;
		Vector3 position = this.armyObject.transform.localPosition;
		float now = ServerClock.GameTime();
		float elapsed = now - this.lastUpdate;
		this.lastUpdate = now;
		if (this.unit.Action == UnitState.Walk && this.unit.Target != null)
		{
			Vector3 target = this.ToLocal(this.unit.Target.Position);
			float remaining = this.unit.ArrivalTime - now;
			float step = (remaining <= elapsed) ? 1f : (elapsed / remaining);
			this.armyObject.transform.localPosition = position + (target - position) * step;
		}
		else
		{
			this.armyObject.transform.localPosition = this.ToLocal(this.unit.Position);
		}
	}

	private Vector3 ToLocal(Fix64Point point)
	{
		return CoordinateConverter.TileToWorld((Vector2)point) + this.offset;
	}

	protected override void _DisposeInternal()
	{
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.Every0_1Second);
		UnityEngine.Object.Destroy(this.armyObject);
		this.armyObject = null;
	}

	private IArmyUnit unit;

	private UnitSelectionView view;

	private GameObject armyObject;

	private Vector3 offset;

	private float lastUpdate;
}
