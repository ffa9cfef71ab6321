/// <summary>
/// Generation of the cached per-Faction data; a faction change resets it, so views holding
/// data of an older generation fetch again.
/// </summary>
public static class FactionCache
{
    public static int Generation;

    public static void Reset()
    {
        Generation++;
    }
}
