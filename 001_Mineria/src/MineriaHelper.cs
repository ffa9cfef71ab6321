/// <summary>
/// Child names shared by the game's prefabs.
/// </summary>
public static class MineriaHelper
{
    public static class Object_Name
    {
        public const string g = "Label";
    }
}
