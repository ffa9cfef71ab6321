/*
 * Shows a light-dismiss popup of actions for one guild member, opened from a GuildDialog. Show
 * creates the popup through UIDialog.CreateDialog. _InitializeDialog stores the opening dialog and
 * the member, then builds three buttons, a header and the content. The button callbacks and the
 * reply handlers read _Dialog and _Member, so those fields must be set before any button is used.
 * The first two buttons send a GuildJoinRequest carrying the guild id and the member id. Server
 * replies come back on the main thread and show a localized message that names the member.
 */
using UnityEngine;
using Mineria.Network;
using Mineria.GUI;
using GameHost.GUI.Dialog;

public sealed class MemberPopup : DialogBase3
{
	GuildDialog _Dialog;
	Player _Member;

	void PromoteMember()
	{
		// The popup closes before the permission check, so it is gone whether the request is sent
		// or the error box is shown.
		CloseDialog();
		// Permission is read from the guild data held by the opening dialog.
		if (Player.Current.GetPermission(_Dialog.Data, GuildDetails.PerMissions.CanRemoveOtherMembers))
		{
			GuildInviteRequest request = new GuildInviteRequest();
			GuildJoinRequest data = new GuildJoinRequest();
			data.GuildId = _Dialog.Data.Id;
			data.PlayerId = _Member.Id;
			// The reply handler runs on the main thread, where it can show a MessageBox; its
			// message uses _Member's name.
			request.Send(data).SetMainThreadHandler(OnPromoteGuildMemberComplete);
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
		}
	}

	void RemoveMember()
	{
		CloseDialog();
		if (Player.Current.GetPermission(_Dialog.Data, GuildDetails.PerMissions.CanRemoveOtherMembers))
		{
			MessageHandler907 request = new MessageHandler907();
			GuildJoinRequest data = new GuildJoinRequest();
			data.GuildId = _Dialog.Data.Id;
			data.PlayerId = _Member.Id;
			request.Send(data).SetMainThreadHandler(OnRemoveGuildMemberComplete);
		}
		else
		{
			MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
		}
	}

	void ShowPublicProfile()
	{
		CloseDialog();
		_Dialog.ShowPlayerPublicProfile(_Member);
	}

	protected void _InitializeDialog(Rect rect, Player member, GuildDialog dialog)
	{
		// Background mode and full-screen effect are set before the buttons and content are built.
		_backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

			_Dialog = dialog;
		_Member = member;
		
		var dialogObject = DialogObject;
		// Each DialogButton pairs a caption with a Callback. An Activate hook, where one is given,
		// receives the button's GameObject; the third button has no Activate hook.
		var buttons = _InitializeButtons(dialogObject, new DialogButton[3]
		{
			new DialogButton
			{
				Caption = "DISBAND",
				Callback = RemoveMember, 
				Activate = DisbandGuildIfPossible
			},
			new DialogButton
			{
				Caption = "PROMOTE",
				Callback = PromoteMember,
				Activate = RemoveMemberCheck
			},
			new DialogButton
			{
				Caption = "SHOW PROFILE",
				Callback = ShowPublicProfile
			}
		});
		
		_InitializeHeader(Localization.Get("SH.Caption.GuildMemberOptions.001"));
		_InitializeContent(rect, buttons, 16f, 12f, 20f, 6f, ButtonLayout.BOTTOM);
	
	}
	
	public static MemberPopup Show(Rect rect, Player member, GuildDialog dialog)
	{
		return UIDialog.CreateDialog<MemberPopup> (DialogRoot.Get(), "SH.Dialogs.GuildMemberOptions", rect, member, dialog);
	}
	
	void OnPromoteGuildMemberComplete(GuildResponse response, Message request)
	{
		// Only a successful response shows a message; a failed one shows nothing here.
		if (BaseResponse.SUCCESS(response))
			MessageBox.Show(string.Format(Localization.Get("SH.GrowlMessages.ChangeGuildMemberLevelSuccess.001"), _Member.Name));
	}
	
	void OnRemoveGuildMemberComplete(GuildResponse response, Message request)
	{
		if (BaseResponse.SUCCESS(response) &&
		    BaseResponse.SUCCESS(response))
		{
			MessageBox.Show(string.Format(Localization.Get("SH.GrowlMessages.ChangeGuildMemberLevelSuccess.003"), _Member.Name));
		}
	}
	
	void DisbandGuildIfPossible(GameObject sender)
	{
		if (Player.Current.GetPermission(_Dialog.Data, GuildDetails.PerMissions.CanRemoveOtherMembers) == false)
		{
			// Without permission, only the sprite is swapped to the disabled look. Pressing the
			// button still runs its callback, which checks permission again and shows the error
			// box.
			sender.GetComponent<UISprite>().spriteName = "YellowButton-Disabled";
		}
	}
	
	void RemoveMemberCheck(GameObject sender)
	{
		if (Player.Current.GetPermission(_Dialog.Data, GuildDetails.PerMissions.CanRemoveOtherMembers) == false)
		{
			sender.GetComponent<UISprite>().spriteName = "YellowButton-Disabled";
		}
	}
}
