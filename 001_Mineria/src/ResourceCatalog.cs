using System;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// The shop's offers, kept on disk between runs; bmu is the table's version, sent back in the
/// config request. Version counts local changes, so an open shop knows when to rebuild.
/// </summary>
public sealed class ResourceCatalog
{
    [SerializedName("A")]
    public string bmu;

    [SerializedName("B")]
    public ItemPackage[] Packages = new ItemPackage[0];

    [SerializedName("C")]
    public bool IsNewSaleAvailable;

    [Transient]
    public int Version;

    [Transient]
    public DateTime? LastSyncTime;

    [Transient] public ItemPackage[] bmv { get { return Packages; } }
    [Transient] public bool IsSyncRequired { get { return LastSyncTime == null; } }

    [Transient]
    public bool IsAnySaleEventActive
    {
        get { return Array.Exists(Packages, p => !p.IsExpired && !string.IsNullOrEmpty(p.cpi)); }
    }

    [Transient]
    static ResourceCatalog s_instance = null;

    public static ResourceCatalog Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<ResourceCatalog>(@"V5/ResourceCatalog");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                value.Version = s_instance == null ? 1 : s_instance.Version + 1;
                s_instance = value;
                StorageHelper.SaveToPersistent<ResourceCatalog>(s_instance, @"V5/ResourceCatalog");
            }
        }
    }

    /// <summary>
    /// Orders the offers by SortOrder.
    /// </summary>
    public void Prepare()
    {
        Array.Sort(Packages, (a, b) => a.SortOrder.CompareTo(b.SortOrder));
    }

    /// <summary>
    /// Drops the offers that have ended.
    /// </summary>
    public void Validate()
    {
        Packages = Array.FindAll(Packages, p => !p.IsExpired);
    }

    /// <summary>
    /// Marks the catalog as synced now; the new sale, if any, has been taken in.
    /// </summary>
    public void Sync()
    {
        LastSyncTime = ServerClock.Now();
        IsNewSaleAvailable = false;
        Version++;
    }

    /// <summary>
    /// A new account must sync the shop before it is shown.
    /// </summary>
    public void bne()
    {
        LastSyncTime = null;
    }

    /// <summary>
    /// The offer of the store product: the one at offset when it matches, else the first that does.
    /// </summary>
    public ItemPackage FindPackage(string productId, int offset)
    {
        if (0 <= offset && offset < Packages.Length && Packages[offset].ProductId == productId)
            return Packages[offset];
        return Array.Find(Packages, p => p.ProductId == productId);
    }
}
