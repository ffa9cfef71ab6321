using Mineria.Network;
using fastJSON;

/// <summary>
/// The body of the reward, referral, search and settings requests; each fills only what it needs.
/// </summary>
public sealed class ClaimRewardPayload : BaseRequest
{
    [SerializedName("A")] public string Nickname;
    [SerializedName("B")] public int Tier;
    [SerializedName("C")] public string eqs;
    [SerializedName("D")] public string eqm;
    [SerializedName("E")] public string BlogId;
    [SerializedName("F")] public string Key;
    [SerializedName("G")] public string Email;
    [SerializedName("H")] public string Id;
    [SerializedName("I")] public long Setting;

    public void SetSetting(long setting)
    {
        Setting = setting;
    }

    public void SetId(string id)
    {
        Id = id;
    }
}
