using System;

/// <summary>
/// Posts a system notice into the world chat.
/// </summary>
public static class ChatService
{
    public static void PostNotice(string text, string sender)
    {
        ChatLogs notice = new ChatLogs();
        notice.UniqueID = Guid.NewGuid().ToString();
        notice.Id = sender;
        notice.Message = text;
        notice.IsSystemMessage = true;
        notice.DateUtc = ServerClock.GetUtcNow();
        ChatLogs.WorldChat.Add(notice);
        ChatLogs.WorldChat.Sort();
    }
}
