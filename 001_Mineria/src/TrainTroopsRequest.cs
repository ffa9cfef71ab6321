/// <summary>
/// Request fields that fastJSON serializes under single-letter keys: slot, amount and troop array,
/// then name, label, hash and revision.
/// </summary>
public sealed class TrainTroopsRequest : Mineria.Network.BaseRequest
{
    [fastJSON.SerializedName("C")]
    public int Slot;

    [fastJSON.SerializedName("D")]
    public int Amount;

    [fastJSON.SerializedName("E")]
    public SH.Model.Troop[] Troops;

    [fastJSON.SerializedName("G")]
    public string Name;

    [fastJSON.SerializedName("H")]
    public string Label;

    [fastJSON.SerializedName("I")]
    public string Hash;

    [fastJSON.SerializedName("J")]
    public int Revision;
}
