using System;
using System.Collections.Generic;
using fastJSON;
using Mineria.Data;
using SH.Model;

/// <summary>
/// One chat line as the server sends it, and the world and guild chat lists. Lines are the same
/// when their UniqueID is, and sort by time. State 1 and 2 are help requests, answered through
/// MarkHelped; SenderInfo, Player, gxm and LordInfo are the sender under the names their callers
/// use.
/// </summary>
public sealed class ChatLogs : ObservableEntity, IComparable<ChatLogs>
{
    [SerializedName("ID")]
    public string Id;

    [SerializedName("A")]
    public string UniqueID;

    [SerializedName("B")]
    public string Message;

    [SerializedName("C")]
    public DateTime DateUtc;

    [SerializedName("D")]
    public LordInfo LordInfo;

    [SerializedName("E")]
    public int State;

    [SerializedName("F")]
    public HelpStatus HelpInfo;

    [SerializedName("G")]
    public bool IsSystemMessage;

    [SerializedName("H")]
    public MailMessage[] Attachments;

    [Transient]
    private bool _isSelected;

    [Transient] public LordInfo SenderInfo { get { return LordInfo; } }
    [Transient] public LordInfo Player { get { return LordInfo; } }
    [Transient] public LordInfo gxm { get { return LordInfo; } }
    [Transient] public string gxl { get { return Id; } }
    [Transient] public DateTime Timestamp { get { return DateUtc; } }

    [Transient]
    public string DisplayMessage
    {
        get { return IsSystemMessage ? Localization.Get(Message) : Message; }
    }

    [Transient]
    public bool IsSelected
    {
        get { return _isSelected; }
        set { _SetProperty("IsSelected", ref _isSelected, value); }
    }

    public static ObservableList<ChatLogs> WorldChat = new ObservableList<ChatLogs>();

    public static ObservableList<ChatLogs> GuildChatOrigin = new ObservableList<ChatLogs>();

    /// <summary>
    /// The guild chat shown is the list the guild channel fills.
    /// </summary>
    public static ObservableList<ChatLogs> GuildChat { get { return GuildChatOrigin; } }

    /// <summary>
    /// A help the player has just given; the game's code counts none.
    /// </summary>
    public static void SayThanks()
    {
    }

    /// <summary>
    /// Records that the user helped: the request counts one more help, and the user can't help it
    /// again.
    /// </summary>
    public void MarkHelped(string userId)
    {
        if (HelpInfo != null && !HelpInfo.IsAlreadyHelped(userId))
        {
            HelpInfo.HelpReceived++;
            HelpInfo.Helpers = HelpInfo.Helpers == null ? new string[] { userId } : new List<string>(HelpInfo.Helpers) { userId }.ToArray();
            _NotifyPropertyChanged("HelpInfo");
        }
    }

    public List<MailMessage> GetAttachments()
    {
        return Attachments == null ? new List<MailMessage>() : new List<MailMessage>(Attachments);
    }

    public List<MailMessage> gxy()
    {
        return GetAttachments();
    }

    public int CompareTo(ChatLogs other)
    {
        return DateUtc.CompareTo(other.DateUtc);
    }

    public override bool Equals(object obj)
    {
        ChatLogs other = obj as ChatLogs;
        return other != null && other.UniqueID == UniqueID;
    }

    public override int GetHashCode()
    {
        return UniqueID == null ? 0 : UniqueID.GetHashCode();
    }
}
