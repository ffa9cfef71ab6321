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

/// <summary>
/// A battle record's seed, its commands (BattleEngine.Command[] JSON) and the engine version
/// that recorded them.
/// </summary>
[SerializedName("E")]
public int Seed;

[SerializedName("F")]
public string Layout;

[SerializedName("G")]
public string BronzeString;

[Transient]
public InventoryItem[] hlv { get { return Items; } }
}
