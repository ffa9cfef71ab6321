/*
 * Server reply to a reward claim, carrying two player arrays under the keys A and B.
 */
using Mineria.Network;
using SH.Model;
using fastJSON;

public sealed class ClaimRewardResponse : BaseResponse
{
    [SerializedName("A")] public Player[] Results;
    [SerializedName("B")] public Player[] gqy;
}
