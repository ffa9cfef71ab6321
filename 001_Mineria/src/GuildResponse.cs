/*
 * Server reply to guild calls: a guild array, a player array, two single guild objects and a
 * first-join flag, under the keys A to E.
 */
using Mineria.Network;
using SH.Model;
using fastJSON;

public sealed class GuildResponse : BaseResponse
{
    [SerializedName("A")] public Guild[] Guilds;
    [SerializedName("B")] public Player[] guilds;
    [SerializedName("C")] public Guild Members;
    [SerializedName("D")] public Guild GuildData;
    [SerializedName("E")] public bool FirstJoin;
}
