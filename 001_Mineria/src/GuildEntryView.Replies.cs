using Mineria.Network;

public sealed partial class GuildEntryView {
	private sealed partial class GuildJoinState {
		/// <summary>
		/// The guild's full data has come: its profile opens.
		/// </summary>
		internal void OnResponse(GuildResponse response, Message message) {
			if (BaseResponse.SUCCESS(response) && response.GuildData != null) {
				GameHost.GUI.Dialog.GuildDialog.Show(response.GuildData);
			}
		}
	}
}
