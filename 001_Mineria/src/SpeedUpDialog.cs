using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the player's speed-up items (those with attribute 17) to pick one from. The list closes
/// once an item is picked.
/// </summary>
public sealed class SpeedUpDialog
{
    public enum SpeedUpKind
    {
        Technology
    }

    private ItemListDialog _list;

    public void OnAction(Callback<InventoryItem> action)
    {
        _list.AddItemListener(delegate(InventoryItem item)
        {
            action(item);
            _list.CloseDialog();
        });
    }

    public static SpeedUpDialog Show(SpeedUpKind kind, int lightDismissLayer, Rect region)
    {
        List<AccountBundle> bundles = new List<AccountBundle>();
        foreach (InventoryItem item in Player.Current.Amulets)
        {
            if (item != null && item.Amount > 0 && item.Info != null && item.Info.GetAttribute(17) != null)
            {
                bundles.Add(new AccountBundle { account = item });
            }
        }
        SpeedUpDialog dialog = new SpeedUpDialog();
        dialog._list = ItemListDialog.Open(ItemListDialog.ListMode.Single, bundles.ToArray(), lightDismissLayer, region);
        return dialog;
    }
}
