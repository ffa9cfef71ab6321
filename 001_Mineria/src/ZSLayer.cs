/// <summary>
/// Sorting layer names of the world map.
/// </summary>
public static class ZSLayer
{
	public const string MapObjects = nameof(MapObjects);
}
