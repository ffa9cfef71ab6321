/*
 * Drives a referral panel with three milestone reward slots under a host widget. The constructor
 * wires each slot's two children to click handlers once. RefreshView fills the labels from
 * ReferralState and sets each slot's look from GetRewardState. Clicks either send a claim request
 * or show a gift the player already holds. Slots are fixed at indexes 0 to 2, so rewards past the
 * third are never shown and a missing reward hides its slot.
 */
using UnityEngine;
using Mineria;
using Mineria.Data;

internal sealed partial class MilestoneRewardsView : DisposableObject
{
    private UIWidget _host;

    #region Constructor(s)
    public MilestoneRewardsView(UIWidget host)
    {
        _host = host;

        // These are the children for slots 0 to 2. The first three claim through
        // ClaimMilestoneReward, and the last three show a held gift through OnGetGift.
        _host.GetChild(StringTable.Get2(1990714281)).GetEventListener().onClick = OnGetGift_1;
        _host.GetChild(StringTable.Get2(1990714298)).GetEventListener().onClick = OnGetGift_2;
        _host.GetChild(StringTable.Get2(1990714187)).GetEventListener().onClick = OnGetGift_3;
        _host.GetChild(StringTable.Get2(1990714204)).GetEventListener().onClick = OnGiftTextClick_1;
        _host.GetChild(StringTable.Get2(1990714212)).GetEventListener().onClick = OnGiftTextClick_2;
        _host.GetChild(StringTable.Get2(1990714124)).GetEventListener().onClick = OnGiftTextClick_3;
    }
    #endregion

    public UIWidget GetWidget()
    {
        return _host;
    }

	/// <summary>
	/// Update grathering invite info.
	/// </summary>
	public void RefreshView()
	{
		// The end date is formatted with the current culture's short date pattern.
		_host.GetChild<UILabel>(StringTable.Get2(1990719329)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990714132), new object[] { ReferralState.Current.DataEnd.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern) });
		_host.GetChild<UILabel>(StringTable.Get2(1990714166)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990714054), new object[] { ReferralState.Current.TotalReferredUserCount });
		_host.GetChild<UILabel>(StringTable.Get2(1990711945)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990714087), new object[] { ReferralState.Current.TotalReferredUserCount });
		_host.GetChild<UILabel>(StringTable.Get2(1990714008), StringTable.Get2(1990700645)).text = ReferralState.Current.TotalReferredUserCount.ToString(StringTable.Get2(1990700658));

		LocalizedItemInfo[] eventObjs = ReferralState.Current.MilestoneRewards;

		// A slot with no reward gets null and is hidden; with only two rewards, the third slot
		// disappears.
		GetMileStonesState(_host.GetChild(StringTable.Get2(1990714281)), _host.GetChild(StringTable.Get2(1990714204)), eventObjs.Length <= 0 ? null : eventObjs[0]);
		GetMileStonesState(_host.GetChild(StringTable.Get2(1990714298)), _host.GetChild(StringTable.Get2(1990714212)), eventObjs.Length <= 1 ? null : eventObjs[1]);
		GetMileStonesState(_host.GetChild(StringTable.Get2(1990714187)), _host.GetChild(StringTable.Get2(1990714124)), eventObjs.Length <= 2 ? null : eventObjs[2]);
	}

	#region DisposableObject implementation

	/// <summary>
	/// Nothing is torn down here; the handlers set in the constructor stay on the host's children.
	/// </summary>
	protected override void _DisposeInternal()
	{
	}

	#endregion

    /// <summary>
    /// Claims the milestone reward at the specified index.
    /// </summary>
    /// <param name="index"></param>
    private void ClaimMilestoneReward(int index)
    {
        // The slot keeps the rewards array as it was at click time, so the handler works on that
        // array even if ReferralState later holds another.
        RewardSlot slot = new RewardSlot();
        slot.index = index;
        slot.rewards = ReferralState.Current.MilestoneRewards;
        // An index past the end of the rewards sends nothing.
        if (slot.rewards.Length > slot.index)
        {
            ClaimContext context = new ClaimContext();
            context.slot = slot;
            // A claim dialog is opened with no gift before the request goes out, and is kept in
            // the context for the response handler.
            context.dispatcher = GiftClaimService.Show(null);
            GiftPassRequest request = new GiftPassRequest();
            ClaimRewardPayload payload = new ClaimRewardPayload();
            // The reward's key tells the server which milestone is being claimed.
            payload.Key = slot.rewards[slot.index].key;
            request.Send(payload).SetMainThreadHandler(new RequestBase<ClaimRewardPayload, ClaimRewardResponse>.ResponseHandler(context.OnClaimCompleted));
        }
    }

	private void OnGetGift(int index)
    {
		var eventObjs = ReferralState.Current.MilestoneRewards;

		// An index out of range, or no matching gift, does nothing.
		if (eventObjs.Length > index)
		{
			var gift = Player.Current.Gifts.GetGiftByID(eventObjs[index].key, Player.Current.UserID);
			if (gift != null)
			{
				GiftClaimService.Show(gift);
			}
		}
    }
		
	private static int GetRewardState(LocalizedItemInfo obj)
	{
		// Returns 0 while the referred count is under the reward's quantity. Once reached, it
		// returns 1 if the player holds a gift with that key, else 2. With quantity 5, 7 referrals
		// and a held gift, the result is 1.
		int result = 0;
		if (Player.Current.ReferredUserCount >= obj.quantity)
		{
			result = 2;

			if (Player.Current.Gifts.GetGiftByID(obj.key, Player.Current.UserID) != null)
			{
				result = 1;
			}
		}
		return result;
	}


	private void GetMileStonesState(GameObject item, GameObject button, LocalizedItemInfo obj)
	{
		if (obj != null)
		{
			item.SetActive(true);
			button.SetActive(true);
			var state = GetRewardState(obj);

			// Only state 1 makes the OnGetGift child clickable, by enabling its collider, sprite
			// and inner child; state 2 instead shows a child on the claim-side object.
			switch (state)
			{
				case 0:
					item.GetChild(StringTable.Get2(1990714005)).SetActive(false);
					button.GetComponent<BoxCollider>().enabled = false;
					button.GetComponent<UISprite>().enabled = false;
					button.GetChild(StringTable.Get2(1990712244)).SetActive(false);
					break;
				case 1:
					item.GetChild(StringTable.Get2(1990714005)).SetActive(false);
					button.GetComponent<BoxCollider>().enabled = true;
					button.GetComponent<UISprite>().enabled = true;
					button.GetChild(StringTable.Get2(1990712244)).SetActive(true);
					break;
				case 2:
					item.GetChild(StringTable.Get2(1990714005)).SetActive(true);
					button.GetComponent<BoxCollider>().enabled = false;
					button.GetComponent<UISprite>().enabled = false;
					button.GetChild(StringTable.Get2(1990712244)).SetActive(false);
					break;
			}
			// Tier and quantity labels are written for every state, then anchors under the button
			// are reset recursively.
			button.GetChild<UILabel>(StringTable.Get2(1990720721)).text = obj.tier.ToString(StringTable.Get2(1990700658));
			button.GetChild<UILabel>(StringTable.Get2(1990699542)).text = TimeFormatter.FormatLocalized(StringTable.Get2(1990714019), new object[] { obj.quantity });
			UiRefresh.ResetAnchorsRecursive(button);
		}
		else
		{
			// With no reward, both objects are hidden.
			item.SetActive(false);
			button.SetActive(false);
		}
	}    
    
	private void OnGetGift_1(GameObject btn)
	{
		ClaimMilestoneReward(0);
	}
	private void OnGetGift_2(GameObject btn)
	{
		ClaimMilestoneReward(1);
	}
	private void OnGetGift_3(GameObject btn)
	{
		ClaimMilestoneReward(2);
	}

	private void OnGiftTextClick_1(GameObject btn)
	{

		OnGetGift(0);
	}

	private void OnGiftTextClick_2(GameObject btn)
	{
		OnGetGift(1);
	}

	private void OnGiftTextClick_3(GameObject btn)
	{
		OnGetGift(2);
	}

    private sealed partial class ClaimContext
    {
        /// <summary>
        /// Claim dialog opened before the request, for the response handler.
        /// </summary>
        internal GiftClaimService dispatcher;
        internal RewardSlot slot;
    }

    /// <summary>
    /// Index and rewards array captured for one claim.
    /// </summary>
    private sealed class RewardSlot
    {
        internal LocalizedItemInfo[] rewards;
        internal int index;
    }
}
