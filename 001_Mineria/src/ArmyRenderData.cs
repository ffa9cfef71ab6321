using fastJSON;
using Mineria.Data;

/// <summary>
/// How a unit or map cell is drawn: prefabs, scale and formation sound.
/// </summary>
public sealed class ArmyRenderData : CloneableObject
{
    [SerializedName("A")]
    public string PrefabPath;

    [SerializedName("B")]
    public string InnerTemplePath;

    [SerializedName("C")]
    public float Scale = 1f;

    [SerializedName("D")]
    public string gyh;

    [SerializedName("E")]
    public string AudioFormation;

    [Transient]
    public float ViewScale = 1f;
}
