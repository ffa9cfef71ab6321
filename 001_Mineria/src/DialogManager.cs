using System.Collections.Generic;
using Mineria.GUI;
using SH.Model;

/// <summary>
/// Where a dialog was reached from.
/// </summary>
public static class Navigation
{
    public enum Destination
    {
        Shop,
        Resource
    }
}

/// <summary>
/// Opens the player's items of one attribute type and attribute-19 group (-1 for any) over a host.
/// </summary>
public static class DialogManager
{
    public static ItemGroupDialog egs(IHostingDialog host, int type, int group, LordInfo lord, Navigation.Destination destination)
    {
        List<InventoryItem> items = new List<InventoryItem>();
        foreach (InventoryItem item in Player.Current.Amulets)
        {
            if (item != null && item.Amount > 0 && item.Info.AttributeType == type && (group < 0 || item.Info.GetAttributeValue(19) == group))
            {
                items.Add(item);
            }
        }
        return ItemGroupDialog.Show(host, items, type, group);
    }

    public static ItemGroupDialog Open(IHostingDialog host, int type, int group, LordInfo lord, Navigation.Destination destination)
    {
        return egs(host, type, group, lord, destination);
    }
}
