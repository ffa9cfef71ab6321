using Mineria.Network;

/// <summary>
/// A gift claim in flight. Claiming a gift sends its id; when the server accepts, the gift is
/// marked claimed (state 2), a claimed joining reward leaves the player's gifts, and the gifts
/// tell their listeners. Show(null) stands for a claim whose request the caller sends itself.
/// </summary>
public sealed class GiftClaimService
{
    public GiftData Gift;

    public static GiftClaimService Show(GiftData gift)
    {
        GiftClaimService claim = new GiftClaimService();
        claim.Gift = gift;
        if (gift != null)
        {
            ClaimRewardRequest request = new ClaimRewardRequest();
            ClaimRewardPayload payload = new ClaimRewardPayload();
            payload.SetId(gift.Id);
            request.Send(payload).SetMainThreadHandler(claim.OnClaimed);
        }
        return claim;
    }

    public static void kcx(GiftData gift)
    {
        Show(gift);
    }

    private void OnClaimed(ClaimRewardResponse response, Message message)
    {
        if (BaseResponse.SUCCESS(response))
        {
            Gift.State = 2;
            if (Player.Current.Gifts.JoiningReward == Gift)
            {
                Player.Current.Gifts.JoiningReward = null;
            }
            Player.Current.Gifts.NotifyChanged();
        }
    }
}
