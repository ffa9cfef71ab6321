/*
 * Builds a grid dialog of seven buttons from the current player's Amulets collection, each opening
 * an ItemGroupDialog on a filtered subset. BuildControls filters that collection in two ways.
 * _GetFodders keeps entries of attribute type 9, grouped by the value of attribute 19, and
 * _GetItemsOfType keeps entries of a single attribute type. _GetCount sums their amounts for each
 * button's label. Each filtered list is captured by its button's click handler at build time, so a
 * click shows the list as it was then. Show and ShowFullScreen create and host the dialog, and
 * BackAction rebuilds it through _CreateMainDialog.
 */
using System.Collections.Generic;
using Mineria;
using Mineria.GUI;
using GameHost.GUI.Dialog;
using UnityEngine;

public sealed class InventoryDialog : GridDialogBase
{
    /// <summary>
    /// Cached delegate shared by every instance; it is filled on the first BackAction read, and
    /// later reads reuse the same delegate.
    /// </summary>
    private static SimpleGoBackAction.CreateHostedDialogHandler _backActionCreator;

    /// <summary>
    /// Returns a new SimpleGoBackAction on every read, passing the cached creator and this dialog's
    /// runtime type.
    /// </summary>
    public override IHostedDialogBackAction BackAction
    {
        get
        {
            if (_backActionCreator == null)
            {
                _backActionCreator = _CreateMainDialog;
            }
            return new SimpleGoBackAction(_backActionCreator, GetType());
        }
    }

    protected override void BuildControls(GameObject parent, object argument)
    {
        //Setup grid
        SetTitle(Localization.Get(StringTable.Get2(1990661606)));
        Layout = LayoutMode.Default;
        ArrangeVertically = true;
        ExtraFlag = true;
        ShowCityStats = false;

        // One variable is reused for all seven buttons, and each block adds its control to
        // Controls before the next block overwrites it, so the order of the blocks sets the order
        // of the buttons in the grid.
        ListItemControl button = null;

        // Each block follows the same steps: filter, title, icon, badge from IconCatalog, click
        // handler, then either greyscale when the list is empty or a count label.
        List<InventoryItem> Tier3Items = _GetFodders(3);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990660619)));
        button.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.4f;
        button.SetIcon(StringTable.Get2(1990661506));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 9, 3));
        // The anonymous delegate captures Tier3Items as built above, so later changes to Amulets
        // are not seen until the dialog is built again.
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Tier3Items, 9, 3);
        };
        // An empty group still gets its click handler; only its look changes, and its count label
        // is left as the prefab has it.
        if (Tier3Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Tier3Items));
        Controls.Add(button);

        List<InventoryItem> Tier2Items = _GetFodders(2);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990716816)));
        button.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.42f;
        button.SetIcon(StringTable.Get2(1990661549));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 9, 2));
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Tier2Items, 2, 3);
        };
        if (Tier2Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Tier2Items));
        Controls.Add(button);

        List<InventoryItem> Tier0Items = _GetFodders(0);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990716898)));
        // No Scale is set for this button, so it keeps the loader's existing scale.
        button.SetIcon(StringTable.Get2(1990661452));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 9, 0));
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Tier0Items, 0, 3);
        };
        if (Tier0Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Tier0Items));
        Controls.Add(button);

        List<InventoryItem> Tier1Items = _GetFodders(1);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990716809)));
        button.UIObject.GetComponent<UIPrefabLoader>().Scale = Vector3.one * 0.45f;
        button.SetIcon(StringTable.Get2(1990661486));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 9, 1));
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Tier1Items, 1, 3);
        };
        if (Tier1Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Tier1Items));
        Controls.Add(button);

        // The last three buttons filter by attribute type alone through _GetItemsOfType, not by
        // the value of attribute 19.
        List<InventoryItem> Type2Items = _GetItemsOfType(2);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990660664)));
        button.SetIcon(StringTable.Get2(1990661376));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 2, 0));
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Type2Items, 2, 0);
        };
        if (Type2Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Type2Items));
        Controls.Add(button);

        List<InventoryItem> Type6Items = _GetItemsOfType(6);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990661581)));
        button.SetIcon(StringTable.Get2(1990661417));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 6, 0));
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Type6Items, 6, 0);
        };
        if (Type6Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Type6Items));
        Controls.Add(button);

        List<InventoryItem> Type1Items = _GetItemsOfType(1);
        button = new ListItemControl(parent);
        button.SetText(Localization.Get(StringTable.Get2(1990661587)));
        button.SetIcon(StringTable.Get2(1990661426));
        button.Badge.SetCount(IconCatalog.Current.GetBadgeCount(Player.Current, 1, 0));
        button.UIObject.GetEventListener().onClick = delegate {
            ItemGroupDialog.Show(_host, Type1Items, 1, 0);
        };
        if (Type1Items.Count == 0)
        {
            button.UIObject.Grayscale(true);
        }
        else button.UIObject.GetChild<UILabel>(StringTable.Get2(1990700645)).text = string.Format(StringTable.Get2(1990711789), _GetCount(Type1Items));
        Controls.Add(button);
    }

    /// <summary>
    /// Sums Amount over the list, and an empty list gives 0. Null entries are not checked here, but
    /// both filters drop them before the lists reach this method.
    /// </summary>
    private int _GetCount(List<InventoryItem> points)
    {
        int ret = 0;
        for (int i = 0; i < points.Count; i++)
        {
            ret += points[i].Amount;
        }

        return ret;
    }

    private List<InventoryItem> _GetItemsOfType(int type)
    {
        List<InventoryItem> ret = new List<InventoryItem>();
        // Skips null entries and those with Amount of zero or less before comparing the type, so
        // the result holds only stocked entries.
        foreach (InventoryItem point in Player.Current.Amulets)
        {
            if (point != null && point.Amount > 0 && point.Info.AttributeType == type)
            {
                ret.Add(point);
            }
        }
        return ret;
    }

    /// <summary>
    /// Applies the same null and Amount checks as _GetItemsOfType, then keeps only entries of
    /// attribute type 9 and compares their attribute 19 value with type. For example, a type 9
    /// entry whose attribute 19 is 3 goes into the list for 3.
    /// </summary>
    private List<InventoryItem> _GetFodders(int type)
    {
        List<InventoryItem> ret = new List<InventoryItem>();
        foreach (InventoryItem point in Player.Current.Amulets)
        {
            if (point != null)
            {
                if (point.Amount > 0)
                {
                    if (point.Info.AttributeType == 9)
                    {
                        if (point.Info.GetAttributeValue(19) == type) ret.Add(point);
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Creates the dialog with a null argument, hands it to the given host, and returns it to the
    /// caller.
    /// </summary>
    public static InventoryDialog Show(IHostingDialog dialog)
    {
        var newDialog = CreateDialog<InventoryDialog>(dialog, StringTable.Get2(1990661337), null);
        dialog.HostDialog(newDialog);
        return newDialog;
    }

    public static InventoryDialog ShowFullScreen()
    {
        // Opens a full-screen host first, then hosts the dialog inside it through Show.
        var dialog = FullScreenDialog.ShowBlue();
        return Show(dialog);
    }

    /// <summary>
    /// Used as the SimpleGoBackAction creator. It ignores argument and builds a fresh dialog with
    /// the same title key and null argument as Show, without hosting it.
    /// </summary>
    private static IHostedDialog _CreateMainDialog(IHostingDialog host, IHostedDialog argument)
    {
        return CreateDialog<InventoryDialog>(host, StringTable.Get2(1990661337), null);
    }
}
