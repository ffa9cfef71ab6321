using Mineria.Network;

internal sealed partial class GiftsPanel {
    private sealed partial class ReferralSubmission {
        /// <summary>
        /// An accepted code makes the player referred, with its joining reward (the reply's player
        /// carries both): the panel shows the reward to claim.
        /// </summary>
        internal void ayi(ClaimRewardResponse response, Message message) {
            if (BaseResponse.SUCCESS(response)) {
                if (response.Results != null && response.Results.Length > 0) {
                    Player.Current.IsReferred = response.Results[0].IsReferred;
                    Player.Current.Gifts.JoiningReward = response.Results[0].Gifts.JoiningReward;
                }
                Player.Current.Gifts.NotifyChanged();
                owner._OnStateChanged();
            }
        }
    }
}
