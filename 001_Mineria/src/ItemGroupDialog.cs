using System.Collections.Generic;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// One group of the player's items as shop tiles. A tile opens the item's info; its button uses
/// the item.
/// </summary>
public sealed class ItemGroupDialog : GridDialogBase
{
    private List<InventoryItem> _items;

    public override IHostedDialogBackAction BackAction
    {
        get { return new SimpleGoBackAction(CreateBackDialog, GetType()); }
    }

    protected override void BuildControls(GameObject parent, object data)
    {
        _items = (List<InventoryItem>)data;
        Layout = LayoutMode.Default;
        ArrangeVertically = true;
        ShowCityStats = false;
        foreach (InventoryItem item in _items)
        {
            InventoryItem shown = item;
            ShopItemPanel panel = new ShopItemPanel(parent);
            panel.SetDisplayMode(LabeledControl.ItemPanelMode.Shop);
            // A selected tile's button shows the owned count in place of a price, and carries
            // out what the item allows (using it).
            panel.SetSelected(true);
            panel.SetItem(shown.Info);
            panel.UIObject.GetChild("Price_purchase_lbl").GetEventListener().onClick = delegate(GameObject go)
            {
                foreach (UnitAction action in shown.GetAllowedActions())
                    InventoryItem.HandleAction(Player.Current, shown, action);
            };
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
        return CreateDialog<ItemGroupDialog>(host, StringTable.Get2(1990661337), _items);
    }

    /// <summary>
    /// type and group name the items' attribute type and attribute-19 group; the items come ready
    /// picked.
    /// </summary>
    public static ItemGroupDialog Show(IHostingDialog host, List<InventoryItem> items, int type, int group)
    {
        ItemGroupDialog dialog = CreateDialog<ItemGroupDialog>(host, StringTable.Get2(1990661337), items);
        host.HostDialog(dialog);
        return dialog;
    }
}
