using fastJSON;
using SH.Model;

/// <summary>
/// What a battle did to one building: the building (OwnerId), the health it lost (TargetId) and
/// the resources taken from it.
/// </summary>
public sealed class LootRecord
{
    [SerializedName("A")]
    public long OwnerId;

    [SerializedName("B")]
    public long TargetId;

    [SerializedName("C")]
    public ResourceLoot Loot;

    [SerializedName("D")]
    public int Level;
}
