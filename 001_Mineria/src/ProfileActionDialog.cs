/*
 * Action dialog for one chat log entry. _InitializeDialog chooses the buttons. A system message
 * gets one button tied to the first gxy entry. Any other message gets four fixed buttons, up to
 * two command buttons and a block toggle, plus a guild invite in world mode when
 * GameConfig.Current.dgt is 0. Most handlers close the dialog before acting on chatLog.gxm. Create
 * opens it under DialogRoot.kiu() with the given rect, and the entry and chat dialog are passed to
 * initialization.
 */
using System;
using System.Collections.Generic;

public sealed partial class ProfileActionDialog : DialogBase3 {
    private ChatLogs chatLog;
    private ChatDialog chatDialog;

    /// <summary>
    /// Runs directly from the first non-system button. It also runs as the confirm callback set up
    /// in OnClickedInviteToGuild.
    /// </summary>
    private void InviteToGuild() {
        CloseDialog();
        Guild.InviteLord(chatLog.gxm);
    }

    private void OnClickedShowMap() {
        CloseDialog();
        MailService.fth(chatDialog.Host, chatLog.gxm);
    }

    private void OnClickedToggleBlock() {
        CloseDialog();
        // The kkx result on the user's id chooses between ieg and ief. The same test picks the
        // block button's label, so label and action stay paired.
        if (Player.Current.kkx(chatLog.gxm.UserID)) {
            Player.Current.ieg(chatLog.gxm.Name, chatLog.gxm.UserID);
        }
        else {
            Player.Current.ief(chatLog.gxm.Name, chatLog.gxm.UserID);
        }
    }

    private void OnClickedViewDetail() {
        CloseDialog();
        ProfileNavigator.hba(chatLog.gxm);
    }

    private void OnClickedInviteToGuild() {
        // The confirm dialog owns the follow-up through fzp. This dialog closes right away instead
        // of waiting for the answer.
        ConfirmDialog.fzq(Localization.Get("UI_1344"), TimeFormatter.FormatLocalized("UI_290822", new object[] { chatLog.gxm.NameWithShortCode })).fzp(InviteToGuild);
        CloseDialog();
    }

    private void OnClickedCopyMessage() {
        // Unlike the other handlers, copying leaves the dialog open.
        Clipboard.bdb(TimeFormatter.StripInvalidChars(chatLog.Message));
        MessageBox.brv(Localization.Get("NGUI_0139"));
    }

    protected void _InitializeDialog(UnityEngine.Rect rect, ChatLogs data, ChatDialog state) {
        // Set before the buttons are built, so tapping outside dismisses the dialog and no
        // full-screen effect is drawn.
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;
        chatLog = data;
        chatDialog = state;

        //title
        dum(Localization.Get("UI_GUILD_FIND_INFOMATION"));
        List<DialogBase3.DialogButton> controls = new List<DialogBase3.DialogButton>();

        //buttons
        if (data.IsSystemMessage) {
            List<MailMessage> buttons = chatLog.gxy();
            // Only the first entry gets a button; with an empty list the dialog shows no buttons.
            if (buttons.Count > 0) {
                SystemMessageContext context = new SystemMessageContext();
                context.message = buttons[0];
                controls.Add(new DialogBase3.DialogButton {
                    dut = "UI_1627",
                    duv = context.ayt,
                });
            }
        }
        else {
            controls.AddRange(new DialogBase3.DialogButton[] {
                new DialogBase3.DialogButton{ dut="UI_GUILD_FINDINFO_MAP", duv=InviteToGuild, duw = new Callback<UnityEngine.GameObject>(GuildNameGrayscale) },
                new DialogBase3.DialogButton{ dut="UI_GUILD_FINDINFO_COPY", duv=OnClickedCopyMessage },
                new DialogBase3.DialogButton{ dut="UI_GUILD_FINDINFO_DETAIL", duv=OnClickedViewDetail },
                new DialogBase3.DialogButton{ dut="UI_1626", duv=OnClickedShowMap }
            });

            List<MailMessage> referenceActions = chatLog.gxy();
            // Capped at two: five entries give two command buttons, and an empty list gives none.
            // Each gets its own MessageContext, so each button keeps its own message.
            for (int i = 0; i < Math.Min(2, referenceActions.Count); i++) {
                MessageContext context = new MessageContext();
                context.message = referenceActions[i];
                controls.Add(new DialogBase3.DialogButton {
                    dut = "UI_GUILD_FINDINFO_COMMAND",
                    duv = context.ayv,
                    duw = new Callback<UnityEngine.GameObject>(context.ayv)
                });
            }
            controls.Add(new DialogBase3.DialogButton {
                dut = (Player.Current.kkx(data.gxm.UserID)) ? "UI_PVP_LADDER_DIALOG_BLOCK" : "UI_PVP_LADDER_DIALOG_UNBLOCK",
                duv = OnClickedToggleBlock
            });
            if (chatDialog.IsWorldMode() && GameConfig.Current.dgt == 0) {
                controls.Add(new DialogBase3.DialogButton {
                    dut = "UI_1344",
                    duv = OnClickedInviteToGuild
                });
            }
        }

        //generate buttons
        dum(rect, DialogBase3.dum(DialogObject, controls.ToArray()), 16f, 12f, 20f, 6f, DialogBase3.ButtonLayout.Left);
    }

    public static ProfileActionDialog Create(UnityEngine.Rect rect, ChatLogs data, ChatDialog state) {
        //show dialog
        return Mineria.GUI.UIDialog.CreateDialog<ProfileActionDialog>(DialogRoot.kiu(), "dialog_guild_find_info", rect, data, state);
    }

    /// <summary>
    /// One static handler, created on first use and shared by every dialog. It shows
    /// UI_GUILD_TAG_UPDATED only on success.
    /// </summary>
    private static RequestBase<PairRequest, Mineria.Network.BaseResponse>.ResponseHandler OnClickedSetGuildMarker;
    private void _context_scrollview_detail(int index) {
        // Only index 0 sends a request, passing chatLog.gxl as Primary; other indexes do nothing.
        if (index == 0) {
            yb request = new yb();
            PairRequest requestData = new PairRequest();
            requestData.Primary = chatLog.gxl;

            if (OnClickedSetGuildMarker == null) {
                //Marker updated
                OnClickedSetGuildMarker = delegate (Mineria.Network.BaseResponse response, Message b) {
                    if (Mineria.Network.BaseResponse.SUCCESS(response)) {
                        MessageBox.brv(Localization.Get("UI_GUILD_TAG_UPDATED"));
                    }
                };
            }
            request.Send(requestData).SetMainThreadHandler(OnClickedSetGuildMarker);
        }
    }

    private void GuildNameGrayscale(UnityEngine.GameObject go) {
        // Greys the button when the player has no guild or the target already has one.
        go.Grayscale(Player.Current.GuildInfo == null || chatLog.gxm.GuildInfo != null);
    }

    private sealed partial class SystemMessageContext {
        internal MailMessage message;
    }

    private sealed partial class MessageContext {
        internal MailMessage message;
    }
}
