/// <summary>
/// Stand-in for the game's hidden string table: the real table is not in the source, so Get2
/// returns the id's decimal text and decodes nothing. Whatever is keyed by such a string (scene,
/// prefab, child name, key) uses that text.
/// </summary>
public static class StringTable
{
    public static string Get2(int id)
    {
        return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
