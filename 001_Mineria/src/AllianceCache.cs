/// <summary>
/// The cached per-Alliance data, which a faction change resets; the game's code keeps none.
/// </summary>
public static class AllianceCache
{
    public static void Reset()
    {
    }
}
