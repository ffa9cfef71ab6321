using System.Collections.Generic;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// One group of the player's items as shop tiles. A tile opens the item's info, where it can be
/// used.
/// </summary>
public sealed class ItemGroupDialog : GridDialogBase
{
    private GroupArgs _args;

    public override IHostedDialogBackAction BackAction
    {
        get { return new SimpleGoBackAction(CreateBackDialog, GetType()); }
    }

    protected override void BuildControls(GameObject parent, object data)
    {
        _args = (GroupArgs)data;
        Layout = LayoutMode.Default;
        ArrangeVertically = true;
        ShowCityStats = false;
        foreach (InventoryItem item in _args.items)
        {
            InventoryItem shown = item;
            ShopItemPanel panel = new ShopItemPanel(parent);
            panel.SetDisplayMode(LabeledControl.ItemPanelMode.Shop);
            panel.SetItem(shown.Info);
            panel.UIObject.GetEventListener().onClick = delegate(GameObject go)
            {
                Vector3 p = UICamera.currentCamera.WorldToScreenPoint(go.transform.position) / StorageHelper.GetUiScale();
                ItemInfoDialog.Create(new Rect(p.x - 100f, p.y - 100f, 200f, 200f), shown, LightDismissLayer);
            };
            Controls.Add(panel);
        }
    }

    private IHostedDialog CreateBackDialog(IHostingDialog host, IHostedDialog child)
    {
        return CreateDialog<ItemGroupDialog>(host, StringTable.Get2(1990661337), _args);
    }

    /// <summary>
    /// type is the items' attribute type, group their attribute-19 value (-1 for any).
    /// </summary>
    public static ItemGroupDialog Show(IHostingDialog host, List<InventoryItem> items, int type, int group)
    {
        ItemGroupDialog dialog = CreateDialog<ItemGroupDialog>(host, StringTable.Get2(1990661337), new GroupArgs { items = items, type = type, group = group });
        host.HostDialog(dialog);
        return dialog;
    }

    private sealed class GroupArgs
    {
        internal List<InventoryItem> items;
        internal int type;
        internal int group;
    }
}
