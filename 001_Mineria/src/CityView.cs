using SH.Scene;

/// <summary>
/// Switches the main scene from the world map to the player's city.
/// </summary>
public static class CityView
{
	public static void Show(Player player)
	{
		MainScene scene = UnityEngine.Object.FindObjectOfType<MainScene>();
		if (scene != null && player == Player.Current)
		{
			scene.RequestCityView();
		}
	}
}
