using fastJSON;

/// <summary>
/// An item kind as ItemDatabase holds it. AttributeType says what using it does (1 opens a bag
/// of Ingredients, 9 starts a buff, 2 is a resource, 7 a bookmark pack); Attributes hold its
/// numbers by type (8 buff kind, 5 buff seconds, 17 speed-up seconds, ...).
/// </summary>
public sealed class GameItem
{
    [SerializedName("A")]
    public int Id;

    [SerializedName("B")]
    public string NameKey;

    [SerializedName("C")]
    public long Price;

    [SerializedName("D")]
    public int AttributeType;

    [SerializedName("E")]
    public int GiftPackageKind;

    [SerializedName("F")]
    public ItemAttribute[] Attributes;

    [SerializedName("G")]
    public Ingredient[] Ingredients;

    [SerializedName("H")]
    public bool IsShopItem;

    [SerializedName("I")]
    public bool IsUsable;

    [SerializedName("J")]
    public string PackageNameKey;

    [Transient] public string Name { get { return Localization.Get(NameKey); } }
    [Transient] public string NameForInfoDialog { get { return Name; } }
    [Transient] public string NameInPackage { get { return string.IsNullOrEmpty(PackageNameKey) ? Name : Localization.Get(PackageNameKey); } }
    [Transient] public int gmd { get { return Id; } }
    [Transient] public bool IsBuff { get { return AttributeType == 9; } }
    [Transient] public bool IsResource { get { return AttributeType == 2; } }
    [Transient] public bool IsBookmark { get { return AttributeType == 7; } }
    [Transient] public int ItemInfoGeneral_Rarity { get { return (int)GetAttributeValue(0); } }

    /// <summary>
    /// The attribute of the type, or null.
    /// </summary>
    public ItemAttribute GetAttribute(int type)
    {
        if (Attributes != null)
        {
            foreach (ItemAttribute attribute in Attributes)
            {
                if (attribute.Type == type)
                    return attribute;
            }
        }
        return null;
    }

    /// <summary>
    /// The value of the attribute of the type, 0 when the item has none.
    /// </summary>
    public long GetAttributeValue(int type)
    {
        ItemAttribute attribute = GetAttribute(type);
        return attribute == null ? 0L : attribute.Value;
    }

    public bool AttributeTypeCheck(int type)
    {
        return GetAttribute(type) != null;
    }

    public ItemAttribute GetItemIngredient(int type)
    {
        return GetAttribute(type);
    }

    public ItemAttribute kgo(int type)
    {
        return GetAttribute(type);
    }

    public bool kgp(int type)
    {
        return AttributeTypeCheck(type);
    }

    public long kgq(int type)
    {
        return GetAttributeValue(type);
    }
}
