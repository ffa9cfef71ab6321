using fastJSON;

/// <summary>
/// One attribute of an item: its type, its value and the text key that describes it. Amount,
/// bmr and ItemInfoGeneral_Rarity are the value under the names their callers use.
/// </summary>
public sealed class ItemAttribute
{
    [SerializedName("A")]
    public int Type;

    [SerializedName("B")]
    public long Value;

    [SerializedName("C")]
    public string bms;

    [Transient] public long Amount { get { return Value; } }
    [Transient] public long bmr { get { return Value; } }
    [Transient] public int ItemInfoGeneral_Rarity { get { return (int)Value; } }

    /// <summary>
    /// The localized text with the value filled in; empty when the attribute has no text.
    /// </summary>
    public string GetText(GameItem item)
    {
        return string.IsNullOrEmpty(bms) ? string.Empty : string.Format(Localization.Get(bms), Value, item.Name);
    }

    public string bmt(GameItem item)
    {
        return GetText(item);
    }
}
