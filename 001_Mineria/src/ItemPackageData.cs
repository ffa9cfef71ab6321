using fastJSON;

public sealed class ItemPackageData {

[SerializedName("A")]
public int Id;

[SerializedName("B")]
public InventoryItem[] Items;

/// <summary>
/// The keys skip C. Name is read from key D.
/// </summary>
[SerializedName("D")]
public string Name;

[Transient]
public InventoryItem[] hlv { get { return Items; } }
}
