using System;
using Mineria.GUI;

/// <summary>
/// Services the running scene offers to game code. City commands go out at once on the channel
/// type given.
/// </summary>
public sealed class SceneServices
{
	private static readonly SceneServices s_instance = new SceneServices();

	public static SceneServices GetInstance() { return s_instance; }
	public static SceneServices Instance() { return s_instance; }
	public static SceneServices Get() { return s_instance; }

	// The scene parts these notices are for (a guide, a chat tab, the mailbox's notices) are not in
	// the game's code, and its views follow the model's own change events: nobody listens.
	public void ClearAll() { }
	public void Refresh() { }
	public void CheckGuide() { }
	public void HideChatTab() { }
	public void ClearMailboxNotifications() { }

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
