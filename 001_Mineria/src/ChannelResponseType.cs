using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The reply of the map requests: the cell, the city on it and its owner, and what it holds.
/// </summary>
public sealed class ChannelResponseType : BaseResponse
{
    [SerializedName("A")] public MapCell Cell;
    [SerializedName("B")] public PlayerCity City;
    [SerializedName("C")] public Player Owner;
    [SerializedName("D")] public HoldingInfo Holdings;
    [SerializedName("E")] public long ihj;

    public sealed class HoldingInfo
    {
        [SerializedName("A")] public long Powder;
    }
}
