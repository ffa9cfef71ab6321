using System;
using fastJSON;

/// <summary>
/// A planned maintenance of one continent, as the server lists it in MaintenanceLookup.
/// </summary>
public sealed class MaintenanceWindow
{
    [SerializedName("A")]
    public string ContinentId;

    [SerializedName("B")]
    public DateTime StartTime;
}
