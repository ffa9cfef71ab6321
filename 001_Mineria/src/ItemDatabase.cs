using System;
using fastJSON;

/// <summary>
/// Every item kind, and the gem price of time ([seconds, gems] points of a curve), kept on disk
/// between runs; ejs is the table's version, sent back in the config request.
/// </summary>
public sealed class ItemDatabase
{
    [SerializedName("A")]
    public string ejs;

    [SerializedName("B")]
    public GameItem[] Items;

    [SerializedName("C")]
    public long[][] TimeCost;

    [Transient]
    static ItemDatabase s_instance = null;

    public static ItemDatabase Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<ItemDatabase>(@"V5/ItemDatabase");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<ItemDatabase>(s_instance, @"V5/ItemDatabase");
            }
        }
    }

    /// <summary>
    /// The item kind with the id, or null.
    /// </summary>
    public GameItem GetItem(int id)
    {
        if (Items != null)
        {
            foreach (GameItem item in Items)
            {
                if (item.Id == id)
                    return item;
            }
        }
        return null;
    }

    public GameItem GetInfoById(int id)
    {
        return GetItem(id);
    }

    public GameItem ejw(int id)
    {
        return GetItem(id);
    }

    /// <summary>
    /// Gems that skip the seconds, rounded up; nothing left costs nothing.
    /// </summary>
    public long GemsForTime(long seconds)
    {
        return seconds <= 0L || TimeCost == null ? 0L : (long)Math.Ceiling(MathUtils.EvaluateCurve(TimeCost, seconds));
    }

    public long GetSpeedUpGemCost(long seconds)
    {
        return GemsForTime(seconds);
    }
}
