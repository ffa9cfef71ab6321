/*
 * Dialog that sets its button label and binds an ObservableList of GuildMember to a
 * VirtualizedListView. It then sends a FeatureRequest carrying the title and message. The response
 * handler sorts the returned members by StatsValue, highest first, and appends them to the
 * observable list the view reads from. ShowRanking hands title, message, button name and frame
 * flag to CreateDialog together with the dialog's string-table name.
 */
using System;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;

public sealed class RankingListDialog : UIDialog {
    static Comparison<GuildMember> _SORT_BY_STAT;

#region Fields

VirtualizedListView _usersList;
ObservableList<GuildMember> _users;

#endregion

#region Methods

protected void _InitializeDialog(string title, string message, string buttonName, bool framePanel) {
    _backgroundMode     = BackgroundMode.BlockedAndTapToDismiss;
    _fullScreenEffect   = FullScreenEffect.Disabled;

    DialogObject.GetChild<UILabel>(StringTable.Get2(1990709959), StringTable.Get2(1990699542)).text = buttonName;

    _users              = new ObservableList<GuildMember>();
    _usersList          = DialogObject.GetChild<VirtualizedListView>(StringTable.Get2(1990712750), StringTable.Get2(1990699686));
    _usersList.Factory  = new ListItemFactory2(framePanel);
    _usersList.Data     = _users;

    // Update list gravity
    UIWidget containerWidget    = _usersList.GetComponent<UIWidget>();
    Transform containerTransform = containerWidget.transform;
    float x = 4f;
    Vector2 max                 = StorageHelper.GetUiSize();
    // The list is placed at x 4, with y derived from the UI height. For a height of 1280, y is
    // (1280 - 208) / 2 - 48 = 488.
    containerTransform.localPosition = new Vector3(x:x, y:(max.y - 208f) / 2f - 48f, z:0f);

    // Request for allied members
    FeatureRequest request = new FeatureRequest();
    GuildJoinRequest data = new GuildJoinRequest();
    data.Title = title;
    data.SetMessage(message);
    request.Send(data).SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(_OnGetAlliedMembers));
}

protected override void _DestroyDialog() {
    ReferenceUtil.DestroyAndClear(ref _usersList);
    // The view is cleared before its backing list.
    ReferenceUtil.DestroyAndClear(ref _users);

    base._DestroyDialog();
}

#endregion

#region Event Handlers

public static RankingListDialog ShowRanking(string title, string message, string buttonName, bool framePanel) => CreateDialog<RankingListDialog>(DialogRoot.GetCanvas(), StringTable.Get2(1990669768), title, message, buttonName, framePanel);

void _OnGetAlliedMembers(GuildResponse response, Message _response_state) {
    // A response that arrives after the dialog is disposed is ignored. A failed response, or one
    // without Members, leaves the list empty and the child below still active.
    if (!IsDisposed && Mineria.Network.BaseResponse.SUCCESS(response) && response.Members != null) {
        _usersList.GetChild(StringTable.Get2(1990711370)).SetActive(false);
        GuildMember[] members = response.Members.MembersArray;
        // The comparison puts c1 before c0, so the order is descending: StatsValue 25 sorts ahead
        // of 10.
        if (_SORT_BY_STAT == null)
            _SORT_BY_STAT = delegate(GuildMember c0, GuildMember c1) { return c1.StatsValue.CompareTo(c0.StatsValue); };
        // Sorts the response's own array in place before it is copied into the list.
        Array.Sort(members, _SORT_BY_STAT);
        _users.AddRange(members);
    }
}

#endregion

}
