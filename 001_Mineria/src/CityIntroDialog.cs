using UnityEngine;

/// <summary>
/// The intro of a new or guest player: it opens on their city, with the world map hidden, and
/// says the text of the step they have reached (ghw sets the step; 0 starts over). A guest city
/// starts in the middle of its continent.
/// </summary>
public static class CityIntroDialog
{
    public static int Step;

    public static void ghw(int step)
    {
        Step = step;
    }

    public static void ResetMainCityPosition()
    {
        PlayerCity city = Player.Current.MainCity;
        city.MapX = WorldMap.Current.CONTINENT_TILE_WIDTH / 2;
        city.MapY = WorldMap.Current.CONTINENT_TILE_HEIGHT / 2;
        city.MapCellId = SH.Model.MapCell.CreateMapCellID(Player.Current.ContinentId, (int)city.MapX, (int)city.MapY);
    }

    public static MessageBox Show(CityScene cityScene, WorldMapPanel mapScene, GameObject root)
    {
        if (mapScene != null)
            mapScene.SetShown(false);
        if (cityScene != null)
            cityScene.Active(true);
        return MessageBox.Show(Localization.Get(string.Format("CityIntro{0}", Step)));
    }
}
