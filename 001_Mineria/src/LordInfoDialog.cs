/*
 * Fills a grid dialog with three list items, each with a localized label, an icon from IconCatalog
 * and a click handler. Each handler calls DialogManager.egs with 9, a number of its own and the
 * LordInfo passed in at creation. The back action rebuilds the same dialog from the same prefab
 * and the stored LordInfo, so going back runs BuildControls again.
 */
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class LordInfoDialog : GridDialogBase
{
    private LordInfo _MyLord;

    public LordInfoDialog()
    {

    }

    public override IHostedDialogBackAction BackAction
    {
        get
        {
            return new SimpleGoBackAction(_CreateChildDialog, GetType());
        }
    }

    protected override void BuildControls(GameObject dialogObject, object userData)
    {
        // userData is read with as, so anything but a LordInfo leaves _MyLord null, and the
        // handlers then pass null on.
        _MyLord = userData as LordInfo;
        SetTitle(Localization.Get("Guild"));
        Layout = GridDialogBase.LayoutMode.Default;
        ArrangeVertically = true;
        ExtraFlag = true;
        ShowCityStats = false;

        ListItemControl item = new ListItemControl(dialogObject);
        item.gce(Localization.Get(StringTable.Get2(1990716816)));
        // The first and third items scale their loaded prefab to 0.42 and 0.45; the second keeps
        // its own scale.
        item.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.42f;
        item.gcf(StringTable.Get2(1990661549));
        item.fha.btr(IconCatalog.Current.dvq(2));
        MineriaExtensions.GetEventListener(item.UIObject).onClick = _OpenFriendlist;
        Controls.Add(item);

        item = new ListItemControl(dialogObject);
        item.gce(Localization.Get(StringTable.Get2(1990716898)));
        item.gcf(StringTable.Get2(1990661452));
        item.fha.btr(IconCatalog.Current.dvq(0));
        MineriaExtensions.GetEventListener(item.UIObject).onClick = _OpenBookmarks;
        Controls.Add(item);

        item = new ListItemControl(dialogObject);
        item.gce(Localization.Get(StringTable.Get2(1990716809)));
        item.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.45f;
        item.gcf(StringTable.Get2(1990661486));
        item.fha.btr(IconCatalog.Current.dvq(1));
        MineriaExtensions.GetEventListener(item.UIObject).onClick = _OpenBlocklist;
        Controls.Add(item);
    }


    /// <summary>
    /// Creates the dialog with info as its user data and hands it to host to display.
    /// </summary>
    public static LordInfoDialog Open(IHostingDialog host, LordInfo info)
    {
        LordInfoDialog friends = UIDialog.CreateDialog<LordInfoDialog>(host, "Prefab/Dialogs/FriendError", info);
        host.HostDialog(friends);
        return friends;
    }

    private IHostedDialog _CreateChildDialog(IHostingDialog host, IHostedDialog child)
    {
        return UIDialog.CreateDialog<LordInfoDialog>(host, "Prefab/Dialogs/FriendError", _MyLord);
    }
    private void _OpenFriendlist(GameObject obj)
    {
        // The three handlers differ only in the second argument: 2 here, 0 for bookmarks and 1 for
        // the blocklist.
        DialogManager.egs(_host, 9, 2, _MyLord, Navigation.Destination.Shop);
    }
    private void _OpenBookmarks(GameObject obj)
    {
        DialogManager.egs(_host, 9, 0, _MyLord, Navigation.Destination.Shop);
    }
    private void _OpenBlocklist(GameObject obj)
    {
        DialogManager.egs(_host, 9, 1, _MyLord, Navigation.Destination.Shop);
    }
}
