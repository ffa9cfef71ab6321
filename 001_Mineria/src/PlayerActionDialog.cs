using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;
using SH.GUI.Control;
using GameHost.GUI.Dialog;

/// <span class="code-summary">Presents the lord right click menu</span>
public sealed partial class PlayerActionDialog : DialogBase3
{
    private UIDialog hostDialog;
    private Player targetPlayer;

    /// <summary>
    /// Every action closes this menu first and then acts on targetPlayer.
    /// </summary>
    private void JoinGuild()
    {
        CloseDialog();
        Guild.JoinFromPlayer(targetPlayer);
    }

    private void ShowProfile()
    {
        CloseDialog();
        ProfileNavigator.hba(SH.Model.LordInfo.FromUser(targetPlayer));
    }

    private void SendMail()
    {
        // Close this dialog
        CloseDialog();

        // Compose mail to this player from the calling dialog's host
        MailService.fth(hostDialog.Host, targetPlayer);
    }

    private void ToggleMarked()
    {
        // Close this dialog
        CloseDialog();

        // The mark state is read again at click time, so the action follows the current state
        // rather than the label built when the menu opened.
        if (Player.Current.kkx(targetPlayer.icd))
        {
            Player.Current.ieg(targetPlayer.Name, targetPlayer.icd);
        }
        else
        {
            Player.Current.ief(targetPlayer.Name, targetPlayer.icd);
        }
    }

    /// <span class="code-summary">Initialize the dialog from a rectangle for background size</span>
    /// <param name="rect">A rectangle that contains the background size for the dialog</param>
    protected void _InitializeDialog(Rect rect, Player user, UIDialog sender)
    {
        PlayerContext context = new PlayerContext();
        context.player = user;

	    _backgroundMode = BackgroundMode.LightDismiss;
	    _fullScreenEffect = FullScreenEffect.Disabled;

        // hostDialog must be non-null, because SendMail reads its Host.
        hostDialog = sender;
        targetPlayer = context.player;

        // Configure the title.
        dum(Localization.Get(StringTable.Get2(1990657770)));

        // Configure the action buttons.
        List<DialogButton> buttons = new List<DialogButton>();
        // The mark button's label uses the same kkx check as ToggleMarked, but it is evaluated
        // when the menu opens.
        buttons.AddRange(
            new DialogButton[]
            {
                new DialogButton()
                {
                    // Only the join button gets the context's ConfigureButton hook.
                    duv = JoinGuild,
                    dut = StringTable.Get2(1990657672),
                    duw = context.ConfigureButton
                },
                new DialogButton()
                {
                    duv = ShowProfile,
                    dut = StringTable.Get2(1990657608)
                },
                new DialogButton()
                {
                    duv = SendMail,
                    dut = StringTable.Get2(1990660396)
                },
                new DialogButton()
                {
                    duv = ToggleMarked,
                    dut = Player.Current.kkx(targetPlayer.icd) ? StringTable.Get2(1990662401) : StringTable.Get2(1990657551)
                }
            }
        );

        // Create the dialog and position it against the given rectangle
        dum(rect, DialogBase3.dum(DialogObject, buttons.ToArray()), 16.0f, 12.0f, 20.0f, 6.0f, DialogBase3.ButtonLayout.Upper);
    }

    /// <span class="code-summary">Show the menu when the lord is tapped.</span>
    /// <returns>The instance.</returns>
    public static PlayerActionDialog Show(Rect rect, Player user, UIDialog sender)
    {
        return CreateDialog<PlayerActionDialog>(DialogRoot.kiu(), StringTable.Get2(1990660116), rect, user, sender);
    }

    private sealed partial class PlayerContext
    {
        /// <summary>
        /// Carries the player for the join button's ConfigureButton hook.
        /// </summary>
        internal Player player;
    }
}
