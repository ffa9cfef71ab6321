/// <summary>
/// The cached per-Faction data, which a faction change resets; the game's code keeps none.
/// </summary>
public static class FactionCache
{
    public static void Reset()
    {
    }
}
