using GameHost.GUI.Dialog;
using SH.Model;
using UnityEngine;

/// <summary>
/// Moves troops between the main city and an own army that has stopped.
/// </summary>
public sealed class TransferAction : MapCellActionControl
{
	public TransferAction(GameObject parent, MapActionDialog owner) : base(nameof(TransferAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Army != null && cell.Army.IsOwnedBy(Player.Current) && !cell.Army.IsMarching;
	}

	protected override void OnAction(MapCell cell)
	{
		TroopTransferDialog.Show(Player.Current.MainCity, Player.Current.MainCity.troops, cell.Army.Troops, 0);
	}
}

/// <summary>
/// Shows an own marching army, with its return button.
/// </summary>
public sealed class RecallAction : MapCellActionControl
{
	public RecallAction(GameObject parent, MapActionDialog owner) : base(nameof(RecallAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Army != null && cell.Army.IsOwnedBy(Player.Current) && cell.Army.IsMarching;
	}

	protected override void OnAction(MapCell cell)
	{
		MarchStatusDialog.Show(cell.Army, Player.Current.MainCity, 0);
	}
}

/// <summary>
/// Marches on a temple the player doesn't hold while it isn't protected.
/// </summary>
public sealed class OccupyAction : MapCellActionControl
{
	public OccupyAction(GameObject parent, MapActionDialog owner) : base(nameof(OccupyAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Type == MapCell.MAP_CELL_TYPE_TEMPLE && !cell.IsOwnedBy(Player.Current) && !cell.IsTempleProtected;
	}

	protected override void OnAction(MapCell cell)
	{
		March(cell, false);
	}
}

/// <summary>
/// Moves the main city onto free land of the homeland with a teleport item (50).
/// </summary>
public sealed class BuildAction : MapCellActionControl
{
	public BuildAction(GameObject parent, MapActionDialog owner) : base(nameof(BuildAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Type == MapCell.MAP_CELL_TYPE_LAND && !cell.HasOwner && cell.IsInsideHomeland && Player.Current.HasItem(50, 1);
	}

	protected override void OnAction(MapCell cell)
	{
		Player.Current.MainCity.RelocateCity(cell, 50);
	}
}

/// <summary>
/// Removes one of the player's map marks; a mark cell's id ends with the mark's id.
/// </summary>
public sealed class DemolishAction : MapCellActionControl
{
	public DemolishAction(GameObject parent, MapActionDialog owner) : base(nameof(DemolishAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Type == MapCell.MAP_CELL_TYPE_MARK;
	}

	protected override void OnAction(MapCell cell)
	{
		for (int i = Player.Current.Marks.Items.Count - 1; i >= 0; i--)
		{
			if (cell.MapCellID.EndsWith(Player.Current.Marks.Items[i].Id))
				Player.Current.Marks.Items.RemoveAt(i);
		}
	}
}

/// <summary>
/// Opens the city hall of the player's own city.
/// </summary>
public sealed class UpgradeAction : MapCellActionControl
{
	public UpgradeAction(GameObject parent, MapActionDialog owner) : base(nameof(UpgradeAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Type == MapCell.MAP_CELL_TYPE_CITY && cell.IsOwnedBy(Player.Current) && Player.Current.MainCity.CityHall != null;
	}

	protected override void OnAction(MapCell cell)
	{
		BuildingDialog.CreateBuildingDialog(Player.Current.MainCity, Player.Current.MainCity.CityHall, true);
	}
}

/// <summary>
/// Sends resources to a guild member's city.
/// </summary>
public sealed class TradeAction : MapCellActionControl
{
	public TradeAction(GameObject parent, MapActionDialog owner) : base(nameof(TradeAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Type == MapCell.MAP_CELL_TYPE_CITY && !cell.IsOwnedBy(Player.Current) && cell.IsOwnedByGuildMember(Player.Current);
	}

	protected override void OnAction(MapCell cell)
	{
		March(cell, true);
	}
}

/// <summary>
/// Invites a lord without a guild into the player's guild.
/// </summary>
public sealed class AllianceAction : MapCellActionControl
{
	public AllianceAction(GameObject parent, MapActionDialog owner) : base(nameof(AllianceAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Lord != null && cell.Lord.GuildInfo == null && !cell.IsOwnedBy(Player.Current) && Player.Current.HasGuildPermission(2);
	}

	protected override void OnAction(MapCell cell)
	{
		Guild.InviteLord(cell.Lord);
	}
}

/// <summary>
/// Writes a mail to the cell's lord.
/// </summary>
public sealed class MessageAction : MapCellActionControl
{
	public MessageAction(GameObject parent, MapActionDialog owner) : base(nameof(MessageAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Lord != null && !cell.IsOwnedBy(Player.Current);
	}

	protected override void OnAction(MapCell cell)
	{
		MailService.fth(owner.Host, cell.Lord);
	}
}

/// <summary>
/// Shows the public profile of the cell's lord.
/// </summary>
public sealed class SearchAction : MapCellActionControl
{
	public SearchAction(GameObject parent, MapActionDialog owner) : base(nameof(SearchAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return cell.Lord != null;
	}

	protected override void OnAction(MapCell cell)
	{
		MailService.Show(owner.Host, cell.Lord);
	}
}

/// <summary>
/// Shows what is known of the cell: the resource of an own camp, and a temple not the player's
/// (refused unless a guild member holds it), in the resource view; any other cell in its dialog.
/// </summary>
public sealed class InfoAction : MapCellActionControl
{
	public InfoAction(GameObject parent, MapActionDialog owner) : base(nameof(InfoAction), parent, owner)
	{
	}

	protected override bool CheckAvailability(MapCell cell)
	{
		return true;
	}

	protected override void OnAction(MapCell cell)
	{
		Army camp = Player.Current.Report.GetResourceReportFrom(cell.Continent.Index, cell.X, cell.Y, true);
		if (camp != null)
			SH.Scene.ResourceScene.OpenWithArmy(cell, camp);
		else if (cell.Type == MapCell.MAP_CELL_TYPE_TEMPLE && !cell.IsOwnedBy(Player.Current))
			SH.Scene.ResourceScene.OpenForGuildMember(cell);
		else
			owner.ShowInfo();
	}

	/// <summary>
	/// Opens a resource cell's dialog; false for any other cell.
	/// </summary>
	public static bool TryOpen(MapCell cell)
	{
		if (cell == null || !cell.IsResource)
			return false;
		MapCellDialog.Show(cell, 0);
		return true;
	}
}
