using Mineria.GUI;
using GameHost.GUI.Dialog;
using SH.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <span class="code-summary">Presents the guild member right click menu</span>
public sealed partial class GuildMemberDialog2 : DialogBase3
{
    private GuildDialog guildDialog;
    private GuildMember member;
    private GuildMember self;
  
    private void ShowPublicProfile()
    {
        CloseDialog();
        guildDialog.ShowPlayerPublicProfile(member);
    }

    private void ShowLordProfile()
    {
        CloseDialog();
        ProfileNavigator.hba(member.Lord);
    }

    /// <summary>
    /// Rechecks, at click time, the same conditions that decided whether the button was shown.
    /// </summary>
    private void ChangeRank()
    {
        // If this user has permission to change ranks and we outrank them
        if (self != null && Player.Current.ief(guildDialog.Data, 8) && self.GuildRank > member.GuildRank)
        {
            RankSelectContext context = new RankSelectContext();
            context.owner = this;

            // List the ranks that the user can assign.
            context.ranks = new List<int>();
            // Lists the ranks below self's rank, highest first. For example, self rank 3 gives [2,
            // 1, 0].
            for (int i = 0; i < 5; ++i)
            {
                if (self.GuildRank > i)
                {
                    // Inserting at the front keeps the list descending, so rank r sits at index
                    // Count - 1 - r. That index preselects the member's current rank; for example,
                    // member rank 1 in [2, 1, 0] selects index 1.
                    context.ranks.Insert(0, i);
                }
            }

            // Exception for the Owner.
            if (self.GuildRank == 5)
            {
                // Only a rank-5 self can assign rank 5, which gives [5, 4, 3, 2, 1, 0].
                context.ranks.Insert(0, 5);
            }

            // Prompt the player to select the new rank.
            ChoiceDialog.CreateChoice(context.ranks.ToArray(), context.ranks.Count - member.GuildRank - 1).OnDialogClosed += context.OnRankSelected;
        }
        else
        {
            // On the permitted path the menu stays open while the choice is shown. Only a refusal
            // closes it here.
            CloseDialog();
            MessageBox.brv(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
        }
    }

    private void SendRankChange(int rank)
    {
        RankChangeContext context = new RankChangeContext();
        context.newRank = rank;
        context.owner = this;
        // Rank numbers grow upward, so a larger new rank counts as a promotion.
        context.isPromotion = context.newRank > member.GuildRank;
        GuildInfoRequest request = new GuildInfoRequest();
        GuildJoinRequest payload = new GuildJoinRequest()
        {
            gms = guildDialog.Data.Id,
            gmr = member.UserID,
            gmt = context.newRank
        };
        request.Send(payload).SetMainThreadHandler(context.OnRankChanged);
    }

    private void KickMember()
    {
        // Closes before the check, so both the confirmation and the refusal show with the menu
        // already gone.
        CloseDialog();

        // Uses the same ief check with 4, and the same outranking rule, that decide whether the
        // kick button is shown.
        if (self != null && Player.Current.ief(guildDialog.Data, 4) && self.GuildRank > member.GuildRank)
        {
            ConfirmDialog.fzp(Localization.Get(StringTable.Get2(1990668939)), string.Format(Localization.Get(StringTable.Get2(1990668957)), member.Name)).fzp(OnKickConfirmed);
        }
        else
        {
            MessageBox.brv(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
        }
    }

    private void SendGiftPass()
    {
        CloseDialog();
        if (Player.Current.IsGiftPassEnabled)
        {
            GiftPassContext context = new GiftPassContext();
            context.owner = this;
            // The DataCache.bmp() value is captured when the gift is sent, not when the response
            // arrives.
            context.giftPass = DataCache.bmp();
            NameQueryRequest request = new NameQueryRequest();
            ClaimRewardPayload payload = new ClaimRewardPayload()
            {
                eqm = member.UserID
            };
            request.Send(payload).SetMainThreadHandler(context.OnGiftPassResponse);
        }
        else
        {
            MessageBox.brv(ServerErrorCode.ERROR_USER_GIFT_PASS_DISABLED);
        }
    }

    /// <span class="code-summary">Initialize the dialog from a rectangle for background size</span>
    /// <param name="rect">A rectangle that contains the background size for the dialog</param>
    protected void _InitializeDialog(UnityEngine.Rect rect, GuildMember guildMember, GuildDialog sender)
    {
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;

        guildDialog = sender;
        member = guildMember;

        // Find ourselves in the current guild data set.
        for (int i = 0; i < guildDialog.Data.members.Count; ++i)
        {
            // Our own entry is found by matching note against Player.Current.icd.
            if (guildDialog.Data.members[i].UserID == Player.Current.icd)
            {
                // self stays null when the current player is not in the member list, and that
                // hides the gift, rank and kick buttons.
                self = sender.Data.members[i];
                break;
            }
        }

        // Configure the title
        dum(guildMember.Name);

        // Configure buttons and their actions.
        List<DialogButton> buttons = new List<DialogButton>();

        // If we're able to send gifts then add the option at the beginning
        if (self != null && !GameConfig.Current.GuildGiftDisabled)
        {
            // When present, the gift button comes first. The two profile buttons follow, then the
            // rank and kick buttons when allowed.
            buttons.AddRange(
                new DialogButton[]
                {
                    new DialogButton()
                    {
                        duv = SendGiftPass,
                        dut = StringTable.Get2(1990668989)
                    }
                }
            );
        }

        // Create the buttons
        buttons.AddRange(
            new DialogButton[]
            {
                new DialogButton()
                {
                     duv = ShowLordProfile,
                     dut = StringTable.Get2(1990657608)
                },
                new DialogButton()
                {
                     duv = ShowPublicProfile,
                     dut = StringTable.Get2(1990660396)
                }
            }
        );

        // If the user is below the owner
        if (member.GuildRank != 5)
        {
            // If we may change ranks and outrank the member then provide
            // the option to change their rank.
            if (self != null && Player.Current.ief(guildDialog.Data, 8) && self.GuildRank > member.GuildRank)
            {
                // Rank-5 members never reach here, so this menu never offers to re-rank or kick
                // them.
                buttons.Add(
                    new DialogButton()
                    {
                        duv = ChangeRank,
                        dut = StringTable.Get2(1990668895)
                    }
                );
            }

            // If we may kick and outrank the member then provide
            // the option to kick them.
            if (self != null && Player.Current.ief(guildDialog.Data, 4) && self.GuildRank > member.GuildRank)
            {
                buttons.Add(
                    new DialogButton()
                    {
                        duv = KickMember,
                        dut = StringTable.Get2(1990668916)
                    }
                );
            }
        }
        
        // Create the dialog and position it against the given rectangle.
        dum(rect, DialogBase3.dum(DialogObject, buttons.ToArray()), 18.0f, 12.0f, 20.0f, 6.0f, DialogBase3.ButtonLayout.Upper);
    }

    /// <span class="code-summary">Show this menu when touching a guild member's name in the guild dialog</span>
    /// <returns>The instance.</returns>
    public static GuildMemberDialog2 Show(UnityEngine.Rect rect, GuildMember user, GuildDialog sender)
    {
        return CreateDialog<GuildMemberDialog2>(DialogRoot.kiu(), StringTable.Get2(1990660116), rect, user, sender);
    }

    private void OnKickConfirmed(int buttonIndex)
    {
        // Index 0 is the confirming button. Any other index does nothing.
        if (buttonIndex == 0)
        {
            GuildKickSender sender = new GuildKickSender();
            GuildJoinRequest payload = new GuildJoinRequest()
            {
                gms = guildDialog.Data.Id,
                gmr = member.UserID
            };
            sender.Send(payload).SetMainThreadHandler(OnKickResponse);
        }
    }

    private void OnKickResponse(GuildResponse response, Message message)
    {
        // A failed kick shows nothing here.
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            MessageBox.brv(string.Format(Localization.Get(StringTable.Get2(1990668822)), member.Name));
        }
    }

    private sealed partial class GiftPassContext
    {
        internal DataCache giftPass;
        internal GuildMemberDialog2 owner;
    }

    private sealed partial class RankSelectContext
    {
        internal List<int> ranks;
        internal GuildMemberDialog2 owner;

        internal sealed class RankClosureContext
        {
            internal int rank;
            internal RankSelectContext context;
        }
    }

    private sealed partial class RankChangeContext
    {
        /// <summary>
        /// isPromotion is fixed when the request is built.
        /// </summary>
        internal int newRank;
        internal bool isPromotion;
        internal GuildMemberDialog2 owner;
    }
}
