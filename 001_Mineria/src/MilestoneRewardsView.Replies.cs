using Mineria.Network;

internal sealed partial class MilestoneRewardsView
{
    private sealed partial class ClaimContext
    {
        /// <summary>
        /// The claimed milestone changes the player's rewards, whose listeners redraw the slots.
        /// </summary>
        internal void OnClaimCompleted(ClaimRewardResponse response, Message message)
        {
            if (BaseResponse.SUCCESS(response))
            {
                Player.Current.Gifts.NotifyChanged();
            }
        }
    }
}
