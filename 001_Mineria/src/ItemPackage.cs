using System;
using fastJSON;

/// <summary>
/// A shop offer of ResourceCatalog: its store product, looks, price text and the items it gives
/// (IAPItem, also cpk). coy is its list kind (0 none, 1 and 2 show the items), cpi its sale label
/// key and cpp the label's priority; a time-limited offer ends at cpm.
/// </summary>
public sealed class ItemPackage
{
    [SerializedName("A")]
    public int Id;

    [SerializedName("B")]
    public string ProductId;

    [SerializedName("C")]
    public string NameKey;

    [SerializedName("D")]
    public string DescriptionKey;

    [SerializedName("E")]
    public string PrefabName;

    [SerializedName("F")]
    public string BackgroundSprite;

    [SerializedName("G")]
    public int[] Color;

    [SerializedName("H")]
    public int Category;

    [SerializedName("I")]
    public int SortOrder;

    [SerializedName("J")]
    public long Amount;

    [SerializedName("K")]
    public string IAPPrice;

    [SerializedName("L")]
    public ItemPackageData IAPItem;

    [SerializedName("M")]
    public int coy;

    [SerializedName("N")]
    public string cpi;

    [SerializedName("O")]
    public int cpp;

    [SerializedName("P")]
    public DateTime cpm;

    [SerializedName("Q")]
    public bool IsTimeLimit;

    [SerializedName("R")]
    public long ExpDistance;

    [Transient] public string Name { get { return Localization.Get(NameKey); } }
    [Transient] public string Description { get { return Localization.Get(DescriptionKey); } }
    [Transient] public ItemPackageData cpk { get { return IAPItem; } }
    [Transient] public bool IsExpired { get { return IsTimeLimit && cpm < ServerClock.jxi(); } }

    /// <summary>
    /// Color holds red, green, blue and alpha, 0-255; without it the background is white.
    /// </summary>
    [Transient]
    public UnityEngine.Color BackgroundColor
    {
        get { return Color == null || Color.Length < 4 ? UnityEngine.Color.white : new UnityEngine.Color(Color[0] / 255f, Color[1] / 255f, Color[2] / 255f, Color[3] / 255f); }
    }
}
