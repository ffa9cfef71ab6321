using System;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// A troop card of the training dialog, on the troop tile prefab: a click trains, a click on the
/// troop's name opens its details. Both go to their handlers with the card as sender.
/// </summary>
public sealed class TroopCardControl : UIControl
{
	public TroopCardControl(GameObject parent, Building building, GridCell cell) : base(StringTable.Get2(1990705899), parent)
	{
		this.building = building;
		this.cell = cell;
		base.UIObject.GetComponent<UIPrefabLoader>().Prefab = cell.eyt.gyi;
		UILabel name = MineriaExtensions.GetChild<UILabel>(base.UIObject, StringTable.Get2(1990711492));
		name.text = cell.Name;
		// Not trainable yet (availability 0) or above the building's level shows greyed.
		MineriaExtensions.Grayscale(base.UIObject, cell.Availability <= 0 || cell.Cost.RequiredLevel > building.Level);
		UIEventListener.Get(base.UIObject).onClick = this.OnPrimary;
		UIEventListener.Get(name.gameObject).onClick = this.OnSecondary;
	}

	public GridCell GetTroopData()
	{
		return this.cell;
	}

	/// <summary>
	/// A negative availability marks a troop this lord cannot have at all; its card is hidden.
	/// </summary>
	public bool IsOwnedByCurrentLord()
	{
		return this.cell.Availability >= 0;
	}

	public void RegisterPrimaryClick(EventHandler handler)
	{
		this.primary += handler;
	}

	public void RegisterSecondaryClick(EventHandler handler)
	{
		this.secondary += handler;
	}

	private void OnPrimary(GameObject go)
	{
		if (this.primary != null)
		{
			this.primary(this, EventArgs.Empty);
		}
	}

	private void OnSecondary(GameObject go)
	{
		if (this.secondary != null)
		{
			this.secondary(this, EventArgs.Empty);
		}
	}

	private event EventHandler primary;

	private event EventHandler secondary;

	private Building building;

	private GridCell cell;
}
