/// <summary>
/// Called with the InventoryItem an event concerns.
/// </summary>
public delegate void UnitEventHandler(InventoryItem item);
