/*
 * Keeps the badge counts the menus show, one int per menu. Every setter passes its own property
 * name to _SetProperty. Each property carries a one-letter serialized name, while the backing
 * fields and TotalCount are marked Transient. TotalCount is computed on every read and stores
 * nothing.
 */
using fastJSON;
using Mineria.Data;

/// <summary>
/// The unread and pending counts the menus badge; TotalCount is what the main menu button shows.
/// </summary>
public sealed class PlayerCounts : ObservableEntity
{
    [SerializedName("A")]
    public int HelpCount
    {
        get { return _helpCount; }
        // The string passed is this property's own name, the same pattern every other count
        // follows.
        set { _SetProperty("HelpCount", ref _helpCount, value); }
    }
    [Transient]
    private int _helpCount;

    [SerializedName("B")]
    public int ReferralCount
    {
        get { return _referralCount; }
        set { _SetProperty("ReferralCount", ref _referralCount, value); }
    }
    [Transient]
    private int _referralCount;

    [SerializedName("C")]
    public int ReferralGiftCount
    {
        get { return _referralGiftCount; }
        set { _SetProperty("ReferralGiftCount", ref _referralGiftCount, value); }
    }
    [Transient]
    private int _referralGiftCount;

    [SerializedName("D")]
    public int MailCount
    {
        get { return _mailCount; }
        set { _SetProperty("MailCount", ref _mailCount, value); }
    }
    [Transient]
    private int _mailCount;

    [SerializedName("E")]
    public int ReportCount
    {
        get { return _reportCount; }
        set { _SetProperty("ReportCount", ref _reportCount, value); }
    }
    [Transient]
    private int _reportCount;

    [SerializedName("F")]
    public int GuildCount
    {
        get { return _guildCount; }
        set { _SetProperty("GuildCount", ref _guildCount, value); }
    }
    [Transient]
    private int _guildCount;

    [SerializedName("G")]
    public int NewsCount
    {
        get { return _newsCount; }
        set { _SetProperty("NewsCount", ref _newsCount, value); }
    }
    [Transient]
    private int _newsCount;

    [SerializedName("H")]
    public int BagCount
    {
        get { return _bagCount; }
        set { _SetProperty("BagCount", ref _bagCount, value); }
    }
    [Transient]
    private int _bagCount;

    [Transient]
    public int TotalCount
    {
        // Six of the eight counts are summed: ReferralCount and ReferralGiftCount are not
        // included. For example, Mail 2, Report 1 and Bag 3 with the rest at 0 give 6.
        get { return MailCount + ReportCount + GuildCount + NewsCount + HelpCount + BagCount; }
    }
}
