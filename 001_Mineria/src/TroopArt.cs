using fastJSON;

/// <summary>
/// A troop level's map icon and its card prefab (gyi).
/// </summary>
public sealed class TroopArt
{
    [SerializedName("A")]
    public string Icon;

    [SerializedName("B")]
    public string gyi;
}
