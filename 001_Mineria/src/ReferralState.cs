using System;
using fastJSON;

/// <summary>
/// The referral programme as the server sets it: its end, the rewards on offer and the milestone
/// rewards, kept on disk between runs; dqt is the table's version, sent back in the config request.
/// </summary>
public sealed class ReferralState
{
    [SerializedName("A")]
    public string dqt;

    [SerializedName("B")]
    public DateTime DataEnd;

    [SerializedName("C")]
    public int TotalReferredUserCount;

    [SerializedName("D")]
    public LocalizedItemInfo[] MilestoneRewards;

    [SerializedName("E")]
    public LocalizedItemInfo[] AvailableRewards;

    [Transient] public DateTime dqv { get { return DataEnd; } }

    [Transient]
    static ReferralState s_instance = null;

    public static ReferralState Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<ReferralState>(@"V5/ReferralState");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<ReferralState>(s_instance, @"V5/ReferralState");
            }
        }
    }
}
