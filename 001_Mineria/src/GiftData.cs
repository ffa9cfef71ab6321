using System;
using fastJSON;

/// <summary>
/// A gift the server lists: a friend's gift, a guild gift or a referral reward. SenderId is who
/// sent it (or whose referral it rewards), Key the reward it stands for.
/// </summary>
public sealed class GiftData
{
    [SerializedName("A")]
    public string Id;

    [SerializedName("B")]
    public string SenderId;

    [SerializedName("C")]
    public string Key;

    [SerializedName("D")]
    public string Prefab;

    [SerializedName("E")]
    public int State;

    [SerializedName("F")]
    public DateTime PurchaseDateUtc;

    [Transient] public string ID { get { return Id; } }
    [Transient] public DateTime hlu { get { return PurchaseDateUtc; } }

    /// <summary>
    /// A referral gift lasts ReferralGiftDuration seconds from its purchase.
    /// </summary>
    [Transient]
    public bool IsReferralGiftExpired
    {
        get { return PurchaseDateUtc.AddSeconds(GameConfig.Current.ReferralGiftDuration) <= ServerClock.GetUtcNow(); }
    }
}
