using fastJSON;

/// <summary>
/// The player's state of one guild gift (0 new, 1 opened, 2 claimed).
/// </summary>
public sealed class GiftState
{
    [SerializedName("A")]
    public string GiftId;

    [SerializedName("B")]
    public int State;
}
