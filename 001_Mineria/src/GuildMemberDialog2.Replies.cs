/*
 * Handles three replies from the member dialog. A successful gift pass refreshes the current
 * player's friend gift state. A picked rank is sent only when it differs from the member's rank. A
 * successful rank change is written back to the member.
 */
using Mineria.GUI;
using Mineria.Network;

public sealed partial class GuildMemberDialog2
{
    private sealed partial class GiftPassContext
    {
        internal void OnGiftPassResponse(ClaimRewardResponse response, Message message)
        {
            if (BaseResponse.SUCCESS(response))
            {
                Player.Current.NotifyFriendGiftUpdated();
            }
        }
    }

    private sealed partial class RankSelectContext
    {
        /// <summary>
        /// A dismissed choice keeps the preselected index, the member's own rank, so nothing is sent.
        /// </summary>
        internal void OnRankSelected(UIDialog dialog)
        {
            // The owner closes before the choice is read; the index still comes from the
            // ChoiceDialog passed in.
            owner.CloseDialog();
            // The selected index maps through ranks, so index 2 sends ranks[2].
            int rank = ranks[(dialog as ChoiceDialog).GetSelectedIndex()];
            if (rank != owner.member.GuildRank)
            {
                owner.SendRankChange(rank);
            }
        }
    }

    private sealed partial class RankChangeContext
    {
        internal void OnRankChanged(GuildResponse response, Message message)
        {
            if (BaseResponse.SUCCESS(response))
            {
                // The member's rank changes only on success, so a failure leaves the old rank
                // shown.
                owner.member.GuildRank = newRank;
            }
        }
    }
}
