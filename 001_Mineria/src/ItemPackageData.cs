using fastJSON;

public sealed class ItemPackageData {

[SerializedName("A")]
public int Id;

[SerializedName("B")]
public PackageItem[] Items;

/// <summary>
/// The keys skip C. Name is read from key D.
/// </summary>
[SerializedName("D")]
public string Name;
}
