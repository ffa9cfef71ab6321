using Mineria.Network;

public sealed partial class Guild
{
	private sealed partial class JoinContext
	{
		/// <summary>
		/// The lord was invited: the guild's data is out of date until it is fetched again.
		/// </summary>
		internal void OnInviteResponse(GuildResponse response, Message message)
		{
			if (BaseResponse.SUCCESS(response) && Player.Current.CurrentGuild != null)
			{
				Player.Current.CurrentGuild.MarkDirty();
			}
		}
	}

	private sealed partial class JoinCallbackContext
	{
		/// <summary>
		/// The player joined the open guild: it becomes the current guild, then the caller goes on.
		/// </summary>
		internal void OnJoinResponse(GuildResponse response, Message message)
		{
			if (BaseResponse.SUCCESS(response))
			{
				if (response.GuildData != null)
				{
					Player.Current.CurrentGuild = response.GuildData;
				}
				if (callback != null)
				{
					callback();
				}
			}
		}
	}
}
