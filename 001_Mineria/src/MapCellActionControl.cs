using GameHost.GUI.Dialog;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

/// <summary>
/// Base of the buttons of the map action menu. A click runs OnAction only while the action is
/// available for the menu's selected cell.
/// </summary>
public abstract class MapCellActionControl : UIControl
{
	protected MapActionDialog owner;

	protected MapCellActionControl(string objectName, GameObject parent, MapActionDialog owner) : base(objectName, parent)
	{
		this.owner = owner;
		UIObject.GetEventListener().onClick = this.OnClick;
	}

	protected MapCell GetCell()
	{
		return this.owner.SelectedMapCell;
	}

	public bool IsActionAvailable()
	{
		return this.GetCell() != null && this.CheckAvailability(this.GetCell());
	}

	protected abstract bool CheckAvailability(MapCell cell);

	protected abstract void OnAction(MapCell cell);

	/// <summary>
	/// A march from the main city to the cell; the troop dialog picks the kind from the cell.
	/// </summary>
	protected static void March(MapCell cell, bool reinforce)
	{
		TroopSelectionDialog.ShowTroopDialog(cell, Player.Current.MainCity, reinforce);
	}

	protected static bool IsForeign(MapCell cell)
	{
		return cell.HasOwner && !cell.IsOwnedBy(Player.Current) && !cell.IsOwnedByGuildMember(Player.Current);
	}

	private void OnClick(GameObject source)
	{
		if (this.IsActionAvailable())
		{
			this.OnAction(this.GetCell());
		}
	}
}

/// <summary>
/// Attacks a foreign lord's unprotected cell or a monster.
/// </summary>
public sealed class AttackAction : MapCellActionControl
{
	public AttackAction(GameObject parent, MapActionDialog owner) : base(nameof(AttackAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.IsMonster || (IsForeign(cell) && !cell.IsProtected);
	}

	protected override void OnAction(MapCell cell)
	{
		March(cell, false);
	}
}

/// <summary>
/// Spies on a foreign lord's city: the server's look at it (503 with the cell) opens the live spy
/// view.
/// </summary>
public sealed class ScoutAction : MapCellActionControl
{
	public ScoutAction(GameObject parent, MapActionDialog owner) : base(nameof(ScoutAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Type == MapCell.MAP_CELL_TYPE_CITY && IsForeign(cell);
	}

	protected override void OnAction(MapCell cell)
	{
		BattleRequest query = new BattleRequest();
		query.Location = cell;
		new NonStreamingRequest()
			.Send(query)
			.SetMainThreadHandler(new RequestBase<BattleRequest, SpyResponse>.ResponseHandler((response, reply) => SH.Scene.SpyScene.OpenWithSpyInfo(cell, response)));
	}
}

/// <summary>
/// Sends troops to gather at a resource nobody holds.
/// </summary>
public sealed class GatherAction : MapCellActionControl
{
	public GatherAction(GameObject parent, MapActionDialog owner) : base(nameof(GatherAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.IsResource && !cell.HasOwner;
	}

	protected override void OnAction(MapCell cell)
	{
		March(cell, false);
	}
}

/// <summary>
/// Reinforces a guild member's cell.
/// </summary>
public sealed class ReinforceAction : MapCellActionControl
{
	public ReinforceAction(GameObject parent, MapActionDialog owner) : base(nameof(ReinforceAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.HasOwner && !cell.IsOwnedBy(Player.Current) && cell.IsOwnedByGuildMember(Player.Current);
	}

	protected override void OnAction(MapCell cell)
	{
		March(cell, true);
	}
}
