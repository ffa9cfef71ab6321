/*
 * Light-dismiss popup anchored to a button, offering two actions for one guild. Join closes the
 * popup and sends a GuildJoinRequest carrying the guild's Id; a successful GuildResponse shows a
 * message with the guild's name and short code, and a failed one shows nothing. Profile closes the
 * popup and asks the GuildDialog given at initialisation to show the guild's public profile.
 */
using UnityEngine;
using GameHost.GUI.Dialog;

public sealed class GuildMemberDialog : DialogBase3
{
	GuildDialog guildDialog;
	Guild guild;

	public GuildMemberDialog() {}

	private void OnJoinClicked()
	{
		// OnJoinResponse still reads the guild field after the dialog has closed, so the field
		// must stay set.
		CloseDialog();

		RequestSender3 task = new RequestSender3();
				
		GuildJoinRequest request = new GuildJoinRequest();
		request.gms = this.guild.Id;
		task.Send(request).SetMainThreadHandler(this.OnJoinResponse);
	}

	private void OnProfileClicked()
	{
		CloseDialog();

		guildDialog.ShowGuildPublicProfile(this.guild);
	}

	protected void _InitializeDialog(Rect buttonRect, Guild name, GuildDialog dialog)
	{
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;

		this.guildDialog = dialog;
		this.guild = name;

		GameObject instance = DialogObject;
		UIWidget[] uIWidget = DialogBase3.dum(instance, new DialogButton[]
		{
			new DialogButton
			{
				dut = StringTable.Get2(1990659818),
				duv = this.OnJoinClicked
			},
			new DialogButton
			{
				dut = StringTable.Get2(1990660396),
				duv = this.OnProfileClicked
			}
		});

		this.dum(Localization.Get(StringTable.Get2(1990658426)));
		this.dum(buttonRect, uIWidget, 16, 12, 20, 6, ButtonLayout.Vertical);
	}

	public static GuildMemberDialog Show(Rect buttonRect, Guild name, GuildDialog dialog)
	{
		return CreateDialog<GuildMemberDialog>(DialogRoot.kiu(), StringTable.Get2(1990660116), buttonRect, name, dialog);
	}

	private void OnJoinResponse(GuildResponse response, Message message)
	{
		if (Mineria.Network.BaseResponse.SUCCESS(response))
		{
			// Format placeholders 0 and 1 receive Name and ShortCode.
			MessageBox.brv(string.Format(Localization.Get(StringTable.Get2(1990659726)), this.guild.Name, this.guild.ShortCode));
		}
	}
}
