using System;
using fastJSON;
using Mineria.Data;
using SH.Model;

/// <summary>
/// What one level, troop or research costs: resources, time in seconds, an instant gem price,
/// and the building (kind and level) the city must have first. The obfuscated names and the
/// ...Cost names are the same fields under the names their callers use.
/// </summary>
public sealed class ResourceCost : CloneableObject
{
    [SerializedName("A")]
    public long Crystal;

    [SerializedName("B")]
    public long Mithril;

    [SerializedName("C")]
    public long Gold;

    [SerializedName("D")]
    public long Food;

    [SerializedName("E")]
    public long Time;

    [SerializedName("F")]
    public long Gem;

    [SerializedName("G")]
    public long RequiredKind;

    [SerializedName("H")]
    public long RequiredLevel;

    [SerializedName("I")]
    public int Space;

    [SerializedName("J")]
    public long Experience;

    [Transient] public long CrystalCost { get { return Crystal; } set { Crystal = value; } }
    [Transient] public long MithrilCost { get { return Mithril; } set { Mithril = value; } }
    [Transient] public long GoldCost { get { return Gold; } set { Gold = value; } }
    [Transient] public long TimeCost { get { return Time; } set { Time = value; } }
    [Transient] public long BuildingType { get { return RequiredKind; } }
    [Transient] public long RequiredBuildingKind { get { return RequiredKind; } }
    [Transient] public long RequiredBuildingType { get { return RequiredKind; } }
    [Transient] public long BuildingLevel { get { return RequiredLevel; } }
    [Transient] public long eff { get { return Crystal; } }
    [Transient] public long efg { get { return Mithril; } }
    [Transient] public long efh { get { return Time; } }
    [Transient] public long efi { get { return RequiredKind; } }
    [Transient] public long efj { get { return RequiredLevel; } }
    [Transient] public long efk { get { return Gold; } }

    /// <summary>
    /// A copy with the resources scaled by resourceRatio and the time by timeRatio, each rounded up.
    /// </summary>
    public ResourceCost Multiplied(float resourceRatio, float timeRatio)
    {
        ResourceCost result = (ResourceCost)MemberwiseClone();
        result.Crystal = (long)Math.Ceiling(Crystal * resourceRatio);
        result.Mithril = (long)Math.Ceiling(Mithril * resourceRatio);
        result.Gold = (long)Math.Ceiling(Gold * resourceRatio);
        result.Food = (long)Math.Ceiling(Food * resourceRatio);
        result.Time = (long)Math.Ceiling(Time * timeRatio);
        return result;
    }

    public ResourceCost ApplyRatios(float resourceRatio, float timeRatio)
    {
        return Multiplied(resourceRatio, timeRatio);
    }

    /// <summary>
    /// The part of the resources the city can't pay from what it has; never below zero.
    /// </summary>
    public ResourceLoot GetMissingResources(PlayerCity city)
    {
        ResourceLoot missing = new ResourceLoot();
        missing.Crystal = Math.Max(0L, Crystal - city.CrystalAvailable);
        missing.Mithril = Math.Max(0L, Mithril - city.MithrilAvailable);
        missing.Gold = Math.Max(0L, Gold - city.GoldAvailable);
        return missing;
    }

    /// <summary>
    /// Gems that buy the missing resources, priced on the restore curves as PlayerCity.BuyResources
    /// prices them.
    /// </summary>
    public double GetMissingResourceGemCost(PlayerCity city)
    {
        ResourceLoot missing = GetMissingResources(city);
        return Gems(GameConfig.Current.CrystalRestoreCost, missing.Crystal) + Gems(GameConfig.Current.MithrilRestoreCost, missing.Mithril) + Gems(GameConfig.Current.GoldRestoreCost, missing.Gold);
    }

    private static double Gems(long[][] curve, long amount)
    {
        return amount <= 0L ? 0.0 : MathUtils.EvaluateCurve(curve, amount);
    }

    public double GetGemsToAfford(PlayerCity city)
    {
        return GetMissingResourceGemCost(city);
    }

    /// <summary>
    /// Gems that buy the missing resources and skip the whole time.
    /// </summary>
    public double GetGemCost(PlayerCity city)
    {
        return GetMissingResourceGemCost(city) + ItemDatabase.Current.GemsForTime(Time);
    }

    public double GetGemsToComplete(PlayerCity city)
    {
        return GetGemCost(city);
    }
}
