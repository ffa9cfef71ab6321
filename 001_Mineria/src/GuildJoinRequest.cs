/*
 * A serialized request body whose fields go out under the single-letter keys A to Q. The guild,
 * broadcast and settings code all share this one type and set only the fields each call needs.
 */
using Mineria.Network;
using fastJSON;

/// <summary>
/// The body of every guild request; each request fills only the fields it needs.
/// </summary>
public sealed class GuildJoinRequest : BaseRequest
{
    [SerializedName("A")] public string GuildId;
    [SerializedName("B")] public string gms;
    [SerializedName("C")] public string NameFilter;
    [SerializedName("D")] public string Name;
    [SerializedName("E")] public string ShortCode;
    [SerializedName("F")] public string gmr;
    [SerializedName("G")] public string PlayerId;
    [SerializedName("H")] public int Faction;
    [SerializedName("I")] public string TargetPlayerID;
    [SerializedName("J")] public int InGameType;
    [SerializedName("K")] public string Language;
    [SerializedName("L")] public int gmt;
    [SerializedName("M")] public int PowerLevel;
    [SerializedName("N")] public int JoinType;
    [SerializedName("O")] public string Title;
    [SerializedName("P")] public string Message;
    [SerializedName("Q")] public string UserId;

    /// <summary>
    /// SetMessage only assigns Message; the settings code sets the field directly instead.
    /// </summary>
    public void SetMessage(string message)
    {
        Message = message;
    }
}
