using SH.Model;
using UnityEngine;

/// <summary>
/// Jumps from a report to a cell on the world map or to a lord's profile; hds remembers what was
/// opened last.
/// </summary>
public static class NavigationUtility
{
    public enum nvgTarget
    {
        None,
        City,
        Player
    }

    public static nvgTarget hds;

    public static void OpenCity(MapCell cell)
    {
        if (cell != null && cell.Continent != null)
        {
            hds = nvgTarget.City;
            SH.Scene.MainScene.SendArmyToCoords(cell.Continent, new Vector2(cell.X, cell.Y));
        }
    }

    public static void OpenPlayer(LordInfo lord)
    {
        if (lord != null)
        {
            ProfileNavigator.hba(lord);
        }
    }
}
