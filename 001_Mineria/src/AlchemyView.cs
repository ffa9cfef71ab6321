/// <summary>
/// Generation of the alchemy view's cached data; a player change wipes it.
/// </summary>
public static class AlchemyView
{
    public static int Generation;

    public static void WipeCache()
    {
        Generation++;
    }
}
