using Mineria.Network;
using fastJSON;

/// <summary>
/// The chat lines of one channel: the faction's or a guild's.
/// </summary>
public sealed class ChatHistoryResponse : BaseResponse
{
    [SerializedName("A")] public ChatLogs[] ChatInfo;
    [SerializedName("B")] public string GuildOrFactGroupId;
}
