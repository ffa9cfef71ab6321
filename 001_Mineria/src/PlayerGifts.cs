using System.Collections.Generic;
using fastJSON;
using Mineria.Data;

/// <summary>
/// The player's gifts: from friends, guild gift states, referral rewards and the joining reward.
/// </summary>
public sealed class PlayerGifts : ObservableEntity
{
    [SerializedName("A")]
    public GiftData[] FriendGift
    {
        get { return _friendGift; }
        set { _SetProperty("FriendGift", ref _friendGift, value); }
    }
    [Transient]
    private GiftData[] _friendGift;

    [SerializedName("B")]
    public GiftData[] ReferralRewards
    {
        get { return _referralRewards; }
        set { _SetProperty("ReferralRewards", ref _referralRewards, value); }
    }
    [Transient]
    private GiftData[] _referralRewards;

    [SerializedName("C")]
    public GiftState[] GuildGiftState;

    [SerializedName("D")]
    public GiftData JoiningReward
    {
        get { return _joiningReward; }
        set { _SetProperty("JoiningReward", ref _joiningReward, value); }
    }
    [Transient]
    private GiftData _joiningReward;

    [SerializedName("E")]
    public long ReferralPoints
    {
        get { return _referralPoints; }
        set { _SetProperty("ReferralPoints", ref _referralPoints, value); }
    }
    [Transient]
    private long _referralPoints;

    [SerializedName("F")]
    public string LastBlogRead;

    /// <summary>
    /// Extra bookmark, starred-report and starred-mail room bought with items.
    /// </summary>
    [SerializedName("G")]
    public long ExtraMarks;

    [SerializedName("H")]
    public long ExtraStarredReports;

    [SerializedName("I")]
    public long ExtraStarredMails;

    /// <summary>
    /// The friend gifts the user sent.
    /// </summary>
    public GiftData[] GetGifts(string userId)
    {
        List<GiftData> list = new List<GiftData>();
        if (FriendGift != null)
        {
            foreach (GiftData gift in FriendGift)
            {
                if (gift.SenderId == userId)
                    list.Add(gift);
            }
        }
        return list.ToArray();
    }

    public GiftData[] bre(string userId)
    {
        return GetGifts(userId);
    }

    /// <summary>
    /// The referral reward for the key given for the user's referral, or null.
    /// </summary>
    public GiftData GetGiftByID(string key, string userId)
    {
        if (ReferralRewards != null)
        {
            foreach (GiftData gift in ReferralRewards)
            {
                if (gift.Key == key && gift.SenderId == userId)
                    return gift;
            }
        }
        return null;
    }

    public void NotifyChanged()
    {
        _NotifyPropertyChanged("FriendGift");
        _NotifyPropertyChanged("PromotionCode");
    }
}
