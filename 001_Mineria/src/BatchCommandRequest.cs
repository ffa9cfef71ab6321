using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The data of one city batch sub-command; each sub-command fills only what it needs.
/// </summary>
public sealed class BatchCommandRequest : BaseRequest
{
    [SerializedName("A")] public string CityId;
    [SerializedName("B")] public long BuildingId;
    [SerializedName("C")] public Troop Troop;
    [SerializedName("D")] public int TechnologyIndex;
    [SerializedName("E")] public int ItemId;
    [SerializedName("F")] public long BuildingKind;
    [SerializedName("G")] public long X;
    [SerializedName("H")] public long Y;
    [SerializedName("I")] public Troop[] Troops;
    [SerializedName("J")] public ResourceLoot Resources;
}
