using Mineria.Network;

internal sealed partial class GiftsPanel {
    private sealed partial class ReferralSubmission {
        /// <summary>
        /// An accepted code makes its joining reward available: the panel shows it.
        /// </summary>
        internal void ayi(ClaimRewardResponse response, Message message) {
            if (BaseResponse.SUCCESS(response)) {
                Player.Current.Gifts.NotifyChanged();
                owner._OnStateChanged();
            }
        }
    }
}
