using Mineria.Network;

public sealed partial class GiftListControl {
    /// <summary>
    /// A claimed gift leaves the player's list, which rebuilds this one.
    /// </summary>
    private void _OnGiftClaimed( ClaimRewardResponse a_Resp, Message a_Message, GiftData a_Gift, DataCache a_Cache ) {
        if ( BaseResponse.SUCCESS( a_Resp ) && Player.Current.Gifts.FriendGift != null ) {
            Player.Current.Gifts.FriendGift = System.Array.FindAll( Player.Current.Gifts.FriendGift, g => g != a_Gift );
        }
    }
}
