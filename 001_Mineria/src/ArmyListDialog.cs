/*
 * Shows a list of armies in a dialog pinned to the bottom of the screen, with a troop detail panel
 * for the army last picked. The dialog is sized from the UI resolution, and the list reads from an
 * observable copy of the given armies. Clicks on rows come back through an item factory; each
 * click replaces the detail panel and slides a selection indicator to the row. When dissemble is
 * set and the current player's spy level is 5 or lower, an info box is shown instead of the panel.
 */
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;
using Mineria;

public sealed class ArmyListDialog : UIDialog
{
    /// <summary>
    /// Detail panel for the selected army; at most one exists, since each click destroys the
    /// previous one first.
    /// </summary>
    private TroopDetailPanel _itemViewController;
    private VirtualizedListView _armyListView;
    private ObservableList<SH.Model.Army> _armyList;
    private GameObject _indicator;
    private bool _dissemble;

    public ArmyListDialog()
    {
    }

    protected void _InitializeDialog(SH.Model.Army[] armyData, bool dissemble)
    {
        _animation = AnimationType.None;
        _backgroundMode = BackgroundMode.LightDismiss;
        _fullScreenEffect = FullScreenEffect.BottomHalf;
        _dissemble = dissemble;
        _armyList = new ObservableList<SH.Model.Army>();
        _armyList.AddRange(armyData);
        Vector2 resolution = StorageHelper.GetUiSize();
        // Puts the dialog's origin at the bottom edge of the UI: with a 720-high UI it sits at y =
        // -360.
        DialogObject.transform.localPosition = new Vector3(0, resolution.y / -2, DialogObject.transform.localPosition.z);

        UIWidget widget = DialogObject.FindChildComponentByName<UIWidget>(StringTable.Get2(1990660476));
        // e.g. a 1280-wide UI gives a 1120-wide widget; the list then starts at (1120 - 160) / -2
        // = -480 and is 960 wide.
        widget.width = (int)resolution.x - 160;
        widget.transform.localPosition = new Vector3(0, widget.height / -2, 0);

        UIWidget listViewContainer = DialogObject.GetChild<UIWidget>(StringTable.Get2(1990712750), StringTable.Get2(1990699686));
        listViewContainer.transform.localPosition = new Vector3((widget.width - 160) / -2, 0, 0);
        _indicator = listViewContainer.GetChild(StringTable.Get2(1990705922));
        UiRefresh.ResetAnchorsRecursive(DialogObject);

        _armyListView = DialogObject.GetChild<VirtualizedListView>(StringTable.Get2(1990712750), StringTable.Get2(1990699686));
        _armyListView.Factory = new ItemFactory(OnClickEvent);
        _armyListView.ViewSize = new Vector2(widget.width - 160, widget.height);
        _armyListView.Data = _armyList;

        // The widget starts centered half its height below the origin and tweens up by its full
        // height in 0.2 s, so it slides in above the bottom edge.
        TweenPosition.Begin(widget.gameObject, 0.2f, new Vector3(0, widget.height / 2, 0));
        if (!_dissemble || Player.Current.SpyLevel > 5)
        {
            // armyData needs at least one element here, since the first army is shown at once.
            _itemViewController = TroopDetailPanel.Create(armyData[0].NameWithOwner, armyData[0].Troops,
                Player.Current, _lightDismissLayer, 32, null, _dissemble);
        }
        else
        {
            MessageBox.Info(Localization.Get(StringTable.Get2(1990698907)));
        }
    }

    private void OnClickEvent(ArmyListItem itemView)
    {
        ReferenceUtil.DestroyAndClear(ref _itemViewController);
        if (!_dissemble || Player.Current.SpyLevel > 5)
        {
            _itemViewController = TroopDetailPanel.Create(itemView.GetArmy().NameWithOwner,
                itemView.GetArmy().Troops, Player.Current, _lightDismissLayer, 32, null, _dissemble);
        }
        else
        {
            MessageBox.Info(Localization.Get(StringTable.Get2(1990698907)));
        }

        // The indicator moves to the clicked row even when the info box is shown instead of the
        // panel.
        TweenPosition.Begin(_indicator, 0.3f, itemView.UIObject.transform.localPosition);
    }

    protected override void _DestroyDialog()
    {
        ReferenceUtil.DestroyAndClear(ref _itemViewController);
        ReferenceUtil.DestroyAndClear(ref _armyListView);
        base._DestroyDialog();
    }

    public static ArmyListDialog CreateDialog4(SH.Model.Army[] armyData, bool dissemble)
    {
        return UIDialog.CreateDialog<ArmyListDialog>(DialogRoot.GetUIRoot(), StringTable.Get2(1990677466), armyData, dissemble);
    }
}
