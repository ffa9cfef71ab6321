using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Marker kinds MapDialog.GoTo can point at.
/// </summary>
public enum MapArrowType
{
	HOME
}

/// <summary>
/// Takes the player from a notice to a place on the world map: the dialog closes and the map
/// opens with the cell there selected.
/// </summary>
public sealed class MapDialog : UIDialog
{
	public void GoTo(Continent continent, Vector2 position, MapArrowType arrow)
	{
		this.CloseDialog();
		SH.Scene.MainScene.SendArmyToCoords(continent, position);
	}
}
