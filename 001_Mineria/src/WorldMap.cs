/// <summary>
/// The world map is the continent registry the server sends at connection: the model files name
/// it WorldMap, the rest ContinentRegistry.
/// </summary>
public static class WorldMap
{
	public static ContinentRegistry Current
	{
		get { return ContinentRegistry.Current; }
	}
}
