internal sealed partial class GiftsPanel : Mineria.GUI.UIControl {
    private MilestoneRewardsView milestoneView;
    private InviteCodeWidget inviteCodeWidget;
    private ReferralWidgetParts referralParts;
    private RewardListView rewardList;

    /// <summary>
    /// Binds the four sub-views to named children, routes three referral clicks to handlers and
    /// lays the panel out once. It then subscribes to gift changes, and _DisposeInternal removes
    /// that subscription again.
    /// </summary>
    public GiftsPanel(UnityEngine.GameObject gameObject) : base("Wheel4Fortune_Label_Layer01", gameObject) {
        milestoneView = new MilestoneRewardsView(UIObject.GetChild<UIWidget>("MyPoint_Wrapper"));
        inviteCodeWidget = new InviteCodeWidget(UIObject.GetChild<UIWidget>("PointsStatus_Wrapper"));
        referralParts = new ReferralWidgetParts(UIObject.GetChild<UIWidget>("InvitationInput"));
        rewardList = new RewardListView(UIObject.GetChild<UIWidget>("AdInvitationInput"));
        referralParts.GetRewardRow().GetEventListener().onClick = _OnConfirmReferralClicked;
        referralParts.GetRewardIcon().GetEventListener().onClick = _OnClickedDone;
        referralParts.GetDeviceNotice().GetEventListener().onClick = _OnCloseClicked;
        _OnStateChanged();

        Player.Current.Gifts.PropertyChanged += _OnGiftChanged;
    }

    private void _OnGiftChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // The event can still arrive after disposal, so the check stops a relayout of destroyed
        // children. Only a PromotionCode change triggers the relayout.
        if (!IsDisposed) {
            Mineria.Data.PropertyNameCollection properties = new Mineria.Data.PropertyNameCollection(e);
            if (properties.Contains(new object[] { "PromotionCode" })) {
                _OnStateChanged();
            }
        }
    }

    /// <summary>
    /// Stacks the blocks from the top down. The cursor starts at half the UI height minus 120, and
    /// each visible block moves it down by its height plus 20. Example: a 1920x1080 UI gives width
    /// 1270 and start y 420. A 200-high milestone block moves the next block to 420 - 20 - 200 =
    /// 200.
    /// </summary>
    private void _OnStateChanged() {
        UnityEngine.Vector2 screenSize = StorageHelper.GetUiSize();
        UnityEngine.Vector3 position = new UnityEngine.Vector3(-5, screenSize.y / 2 - 120f, 0f);
        int targetWidth = (int)(screenSize.x - 650f);
        // The milestone block is shown only while ReferralState.Current.dqv is greater than
        // ServerClock.jxi(). Otherwise it is hidden and takes no space in the stack.
        if (ReferralState.Current.dqv > ServerClock.jxi()) {
            milestoneView.GetWidget().gameObject.SetActive(true);
            milestoneView.GetWidget().width = targetWidth;
            milestoneView.GetWidget().transform.localPosition = position;
            // Refreshing before the height is read lets the offset use the block's updated size.
            milestoneView.RefreshView();
            position += new UnityEngine.Vector3(0, (float)(-20 - milestoneView.GetWidget().height), 0f);
        }
        else {
            milestoneView.GetWidget().gameObject.SetActive(false);
        }
        inviteCodeWidget.GetParentWidget().width = targetWidth;
        inviteCodeWidget.GetParentWidget().transform.localPosition = position;
        inviteCodeWidget.Reposition();
        position += new UnityEngine.Vector3(0, (float)(-20 - inviteCodeWidget.GetParentWidget().height), 0f);
        referralParts.GetWidget().width = targetWidth;
        referralParts.GetWidget().transform.localPosition = position;
        referralParts.Refresh();
        // Refresh can change whether this block is active, so the check comes after it, and a
        // hidden block adds no gap.
        if (referralParts.GetWidget().gameObject.activeSelf) {
            position += new UnityEngine.Vector3(0, (float)(-20 - referralParts.GetWidget().height), 0f);
        }
        rewardList.GetHost().width = targetWidth;
        rewardList.GetHost().transform.localPosition = position;
        rewardList.Build();
    }

    protected override void _DisposeInternal() {
        // Unsubscribes before the children are destroyed, so no late gift change can lay out
        // cleared references.
        Player.Current.Gifts.PropertyChanged -= _OnGiftChanged;
        ReferenceUtil.DestroyAndClear(ref rewardList);
        ReferenceUtil.DestroyAndClear(ref referralParts);
        ReferenceUtil.DestroyAndClear(ref milestoneView);
        ReferenceUtil.DestroyAndClear(ref inviteCodeWidget);
        base._DisposeInternal();
    }

    /// <summary>
    /// A pending joining reward takes priority and is claimed directly. Otherwise the input must be
    /// exactly 9 characters. Its upper-cased form must also differ from Player.Current.idi; if it
    /// matches, UI_290859 is shown. Any other length shows the referrer-not-found error.
    /// </summary>
    private void _OnConfirmReferralClicked(UnityEngine.GameObject gameObject) {
        GiftData request = Player.Current.Gifts.JoiningReward;
        if (request != null) {
            GiftClaimService.kcx(request);
        }
        else if (referralParts.GetInputValue().Length == 9) {
            if (referralParts.GetInputValue().ToUpper() != Player.Current.idi) {
                ReferralSubmission submission = new ReferralSubmission();
                submission.owner = this;
                submission.session = DataCache.bmp();
                np claimRequest = new np();
                ClaimRewardPayload payload = new ClaimRewardPayload();
                payload.eqs = referralParts.GetInputValue();
                // The response is handled on the main thread by submission.ayi, and the submission
                // object carries this panel and the cached session along with it.
                claimRequest.Send(payload).SetMainThreadHandler(submission.ayi);
            }
            else {
                MessageBox.brv(Localization.Get("UI_290859"));
            }
        }
        else {
            MessageBox.brv(ServerErrorCode.ERROR_USER_REFERRER_NOT_FOUND);
        }
    }

    /// <summary>
    /// Static, because it only uses player data. It does nothing when there is no pending joining
    /// reward.
    /// </summary>
    private static void _OnClickedDone(UnityEngine.GameObject gameObject) {
        GiftData request = Player.Current.Gifts.JoiningReward;
        if (request != null) {
            GiftClaimService.kcx(request);
        }
    }

    private void _OnCloseClicked(UnityEngine.GameObject gameObject) {
        // Records the notice as handled by writing 1 under the pending key, but only when a key
        // exists. Then it re-stacks the blocks.
        if (!string.IsNullOrEmpty(referralParts.GetPendingPrefKey())) {
            UnityEngine.PlayerPrefs.SetInt(referralParts.GetPendingPrefKey(), 1);
        }
        _OnStateChanged();
    }

    private sealed partial class ReferralSubmission {
        /// <summary>
        /// Session data from DataCache.bmp(), captured when the code is submitted.
        /// </summary>
        internal DataCache session;
        /// <summary>
        /// The panel that issued the submission.
        /// </summary>
        internal GiftsPanel owner;
    }
}
