/// <summary>
/// Generation of the cached per-Alliance data; a faction change resets it, so views holding
/// data of an older generation fetch again.
/// </summary>
public static class AllianceCache
{
    public static int Generation;

    public static void Reset()
    {
        Generation++;
    }
}
