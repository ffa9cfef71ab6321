using fastJSON;

/// <summary>
/// How a building record looks and sounds: its prefab (gyc), icon, placing sound (gyf) and how
/// its weapon faces (gyg: -1 free, 0 left, 1 right).
/// </summary>
public sealed class BuildingArt
{
    [SerializedName("A")]
    public string gyc;

    [SerializedName("B")]
    public string IconPrefab;

    [SerializedName("C")]
    public string gyf;

    [SerializedName("D")]
    public int gyg = -1;
}
