/// <summary>
/// Called with the PackageItem an event concerns.
/// </summary>
public delegate void UnitEventHandler(PackageItem item);
