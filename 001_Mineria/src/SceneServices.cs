using System;
using Mineria.GUI;

/// <summary>
/// Services the running scene offers to game code. Scene parts subscribe to the notices; leaving a
/// scene drops every subscriber. City commands go out at once on the channel type given.
/// </summary>
public sealed class SceneServices
{
	private static readonly SceneServices s_instance = new SceneServices();

	public event Action Refreshed;
	public event Action GuideChecked;
	public event Action ChatTabHidden;
	public event Action MailboxNotificationsCleared;

	public static SceneServices GetInstance() { return s_instance; }
	public static SceneServices Instance() { return s_instance; }
	public static SceneServices Get() { return s_instance; }

	public void ClearAll()
	{
		Refreshed = null;
		GuideChecked = null;
		ChatTabHidden = null;
		MailboxNotificationsCleared = null;
	}

	public void Refresh() { if (Refreshed != null) Refreshed(); }
	public void CheckGuide() { if (GuideChecked != null) GuideChecked(); }
	public void HideChatTab() { if (ChatTabHidden != null) ChatTabHidden(); }
	public void ClearMailboxNotifications() { if (MailboxNotificationsCleared != null) MailboxNotificationsCleared(); }

	/// <summary>
	/// Sends one city command on a new channel of the given type: the sub-command id, its
	/// arguments and the time it was made at.
	/// </summary>
	public void Execute(int command, object data, Type channelType, DateTime timestamp)
	{
		ResponseChannel channel = (ResponseChannel)Activator.CreateInstance(channelType);
		channel.Send(new BatchCommandData { Command = command, Data = data, Time = timestamp });
	}

	private sealed class BatchCommandData : ChannelRequestData
	{
		public int Command;
		public object Data;
		public DateTime Time;
	}
}
