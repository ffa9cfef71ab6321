/*
 * List row that renders one InventoryItem taken from its Data. It shows an icon through
 * ItemIconView, the item's in-package name and a formatted amount. Matching resources get their
 * name highlighted.
 */
using UnityEngine;

using Mineria.GUI;

public sealed class PackageListItem : VirtualizedListItemBase {

#region Fields

ItemIconView                        _prefab;
UILabel                             _nameLabel;
UILabel                             _amountLabel;
Color                               _nameDefaultColor;
int                                 _nameDefaultFontSize;

#endregion

#region Constructor

public PackageListItem(
        string id, UnityEngine.GameObject dialog) : base(id, dialog) {
    // Store reference to all objects in hierarchy for later use
    _prefab = new ItemIconView(UIObject.GetChild<UIPrefabLoader>(StringTable.Get2(1990712304)), null, null);
    _nameLabel = UIObject.GetChild<UILabel>(StringTable.Get2(1990702797));
    _amountLabel = UIObject.GetChild<UILabel>(StringTable.Get2(1990700645));

    // Captured once here, so _UpdateItem can put the label back to these values before it decides
    // whether to highlight.
    _nameDefaultFontSize = _nameLabel.fontSize;
    _nameDefaultColor = _nameLabel.color;
}

#endregion

#region Overrides

/// <summary>
/// The row has no button state to refresh.
/// </summary>
protected override void _UpdateButton() {}

protected override void _UpdateItem() {
    // Data that is not an InventoryItem, including null, leaves every child untouched.
    InventoryItem item = Data as InventoryItem;
    if (null != item) {
        // Update data
        _prefab.SetData(item.Info);

        _nameLabel.text = item.Info.NameInPackage;

        // Reset it so we don't clobber a formatting from previous state
        _nameLabel.fontSize = _nameDefaultFontSize;
        _nameLabel.color = _nameDefaultColor;

        _amountLabel.text = string.Format(StringTable.Get2(1990711789), item.Amount);

        // A resource whose ingredient 19 has value 3 gets a 40-point name in the dialog warning
        // colour; every other item keeps the restored defaults.
        if (item.Info.IsResource && 3 == item.Info.GetItemIngredient(19).Value) {
            _nameLabel.fontSize = 40;
            _nameLabel.color = DialogRoot.GetWarningColor();
        }
    }
}

#endregion

}
