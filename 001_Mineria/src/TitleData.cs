/// <summary>
/// A lord title from the config tables: its id and the prefab of its map icon.
/// </summary>
public class TitleData
{
    public string ID;
    public string Prefab;

    /// <summary>
    /// The title table, set when the config tables arrive.
    /// </summary>
    public static TitleData[] Current;

    /// <summary>
    /// Null when the table is not loaded or has no such id.
    /// </summary>
    public static TitleData GetByID(string id)
    {
        if (Current != null)
        {
            for (int i = 0; i < Current.Length; i++)
            {
                if (Current[i].ID == id)
                {
                    return Current[i];
                }
            }
        }
        return null;
    }
}
