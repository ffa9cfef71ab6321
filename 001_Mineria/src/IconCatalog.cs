using System;
using Mineria.Data;
using SH.Model;

/// <summary>
/// The badges of the lord and inventory menus, counted from the player's data, and the menu
/// icons by id. Reload tells the listeners that the counts may have changed (a new city hall
/// level opens new upgrades).
/// </summary>
public sealed class IconCatalog
{
    public static IconCatalog Current = new IconCatalog();

    private readonly DisposableEvent _changed = new DisposableEvent();

    public void AddChangeHandler(EventHandler handler)
    {
        _changed.Register(handler);
    }

    public void RemoveChangeHandler(EventHandler handler)
    {
        _changed.Unregister(handler);
    }

    public void Reload()
    {
        _changed.Invoke(this, EventArgs.Empty);
    }

    public string GetIcon(int id)
    {
        return string.Format("icon_{0}", id);
    }

    /// <summary>
    /// Item stacks of the attribute type and rarity tier the player holds.
    /// </summary>
    public int GetBadgeCount(Player player, int type, int tier)
    {
        int count = 0;
        foreach (InventoryItem item in player.icn)
        {
            if (item.Amount > 0 && item.Info != null && item.Info.AttributeType == type && item.Info.ItemInfoGeneral_Rarity == tier)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Item stacks the player can use.
    /// </summary>
    public int GetPlayerCount(Player player)
    {
        int count = 0;
        foreach (InventoryItem item in player.icn)
        {
            if (item.Amount > 0 && item.Info != null && item.Info.IsUsable)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Buildings of the city whose next level can be built now.
    /// </summary>
    public int GetCityCount(PlayerCity city)
    {
        int count = 0;
        foreach (Building building in city.Buildings)
        {
            if (building.IsNextLevelReady)
                count++;
        }
        return count;
    }

    // The badge counts under the names the lord dialogs call: the boost shop (kind 9) by tier.
    public int dvq(int tier) { return GetBadgeCount(Player.Current, 9, tier); }
    public int dvq(PlayerCity city) { return dvq(1); }
    public int dvr(PlayerCity city) { return dvq(2); }
    public int dvt(PlayerCity city) { return dvq(0); }
    public int dvs(int type) { return GetBadgeCount(Player.Current, type, 0); }
    public int jyy() { return GetCityCount(Player.Current.MainCity); }
    public int jzc() { return GetBadgeCount(Player.Current, 1, 0); }

    /// <summary>
    /// Units of the item the player holds.
    /// </summary>
    public int dvp(int itemId, int owned = 0)
    {
        return Player.Current.GetItemCount(itemId);
    }
}
