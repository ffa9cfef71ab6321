using Mineria.Network;
using SH.Model;
using fastJSON;

/// <summary>
/// The guild push: efq holds the bits of what changed (1 state, 2 applicants efp, 4 members,
/// 8 the disaster kind, 16 the guild's name and banner efu); efr and efs tell of a disaster at a
/// cell, eft the guild's gifts.
/// </summary>
public sealed class tf : BaseResponse
{
    [SerializedName("A")] public int efq;
    [SerializedName("B")] public int efp;
    [SerializedName("C")] public GuildInfo efu;
    [SerializedName("D")] public MapCell efr;
    [SerializedName("E")] public string efs;
    [SerializedName("F")] public GiftData[] eft;
}
