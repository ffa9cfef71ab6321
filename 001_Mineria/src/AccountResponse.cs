using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The login, account-creation and guest reply: the player, the session key, the device key and
/// the player's armies.
/// </summary>
public sealed class AccountResponse : BaseResponse
{
    [SerializedName("A")] public Player gqw;
    [SerializedName("B")] public EncryptionService grg;
    [SerializedName("C")] public string grc;
    [SerializedName("D")] public Army[] grd;
}
