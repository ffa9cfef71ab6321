/// <summary>
/// Response payload that fastJSON maps to keys A to E, holding Cell, Count, Building, Army and
/// Resource.
/// </summary>
public sealed class MapCellResponse : Mineria.Network.BaseResponse
{
    [fastJSON.SerializedName("A")]
    public SH.Model.MapCell Cell;

    [fastJSON.SerializedName("B")]
    public int Count;

    [fastJSON.SerializedName("C")]
    public ContinentGrid Building;

    [fastJSON.SerializedName("D")]
    public TempleSlot Army;

    [fastJSON.SerializedName("E")]
    public MailRecord Resource;
}
