using Mineria.Network;

public sealed partial class GuildCreatePanel
{
	private sealed partial class NameSubmitContext
	{
		/// <summary>
		/// The server answers without error only while the name is still free.
		/// </summary>
		internal void HandleNameResponse(GuildResponse response, Message message)
		{
			input.SetStatus(BaseResponse.SUCCESS(response) ? ValidatedInputField.InputStatus.Valid : ValidatedInputField.InputStatus.Error);
		}
	}

	private sealed partial class CodeSubmitContext
	{
		internal void HandleCodeResponse(GuildResponse response, Message message)
		{
			input.SetStatus(BaseResponse.SUCCESS(response) ? ValidatedInputField.InputStatus.Valid : ValidatedInputField.InputStatus.Error);
		}
	}

	private sealed partial class GuildCreateContext
	{
		/// <summary>
		/// The founded guild becomes the player's, its price is paid and the dialog shows it.
		/// </summary>
		internal void HandleCreateResponse(GuildResponse response, Message message)
		{
			if (BaseResponse.SUCCESS(response) && response.GuildData != null)
			{
				Player.Current.MainCity.Gold -= GameConfig.Current.guild_foundation_price;
				Player.Current.CurrentGuild = response.GuildData;
				owner._dialog.ReopenDialog();
			}
		}
	}
}
