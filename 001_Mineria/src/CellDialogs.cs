using Mineria.GUI;
using SH.Model;

/// <summary>
/// The detail dialog of a selected cell: the march status of the player's own army there, the
/// cell's own dialog otherwise.
/// </summary>
public static class CellDialogs
{
	public static UIDialog Show(MapCell cell, int lightDismissLayer)
	{
		if (cell.Army != null && cell.Army.IsOwnedBy(Player.Current))
		{
			return MarchStatusDialog.Show(cell.Army, Player.Current, lightDismissLayer);
		}
		return MapCellDialog.Show(cell, lightDismissLayer);
	}
}
