/// <summary>
/// The alchemy view's cached data, which a player change wipes; the game's code keeps none.
/// </summary>
public static class AlchemyView
{
    public static void WipeCache()
    {
    }
}
