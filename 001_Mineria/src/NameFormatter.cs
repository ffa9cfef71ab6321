/// <summary>
/// Delegate that builds a string from an InventoryItem.
/// </summary>
public delegate string NameFormatter(InventoryItem item);
