using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The body of the map requests: a cell by continent and coordinates, and what to do there.
/// </summary>
public sealed class ChannelRequestType : BaseRequest
{
    [SerializedName("A")] public string ContinentId;
    [SerializedName("B")] public int X;
    [SerializedName("C")] public int Y;
    [SerializedName("D")] public int Amount;
    [SerializedName("E")] public string MapCellId;
    [SerializedName("F")] public string gyj;
    [SerializedName("G")] public int gyk;
    [SerializedName("H")] public int gyl;
    [SerializedName("I")] public LordInfo gyn;
    [SerializedName("J")] public int ContinentIndex;
}
