/*
 * Places a clickable tile at x, y under its parent and fills its first sprite and first label from
 * an inventory item. Clicks go to every handler added with AddClickHandler, with this view as the
 * sender and empty event args.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// An item tile of an item list: the item's icon and amount, clickable.
/// </summary>
public sealed class FactionView : UIControl
{
    private readonly DisposableEvent _clicked = new DisposableEvent();

    public FactionView(GameObject parent, int x, int y) : base("FactionView", parent)
    {
        UIObject.transform.localPosition = new Vector3(x, y, 0f);
        UIObject.GetEventListener().onClick = OnClick;
    }

    public UIButton GetButton()
    {
        // Unity returns null here when the tile's object has no UIButton.
        return UIObject.GetComponent<UIButton>();
    }

    public void SetItem(InventoryItem item)
    {
        // GetComponentInChildren also searches the tile itself and takes the first match; a
        // missing sprite or label is skipped rather than raising an error.
        UISprite icon = UIObject.GetComponentInChildren<UISprite>();
        if (icon != null)
            icon.spriteName = IconCatalog.Current.GetIcon(item.TypeId);
        UILabel amount = UIObject.GetComponentInChildren<UILabel>();
        if (amount != null)
            amount.text = item.Amount.ToString();
    }

    public void AddClickHandler(EventHandler handler)
    {
        _clicked.Register(handler);
    }

    private void OnClick(GameObject sender)
    {
        _clicked.Invoke(this, EventArgs.Empty);
    }
}
