using UnityEngine;
using Mineria.GUI;

/// <summary>
/// Row of a friend gift: its prefab, grayed once claimed. A tap hands the row to the callback.
/// </summary>
public sealed class GiftListItem : UIControl, IVirtualizedListItem
{
    private GiftData _gift;

    public GiftListItem(GameObject parent, Callback<GiftListItem> callback) : base("GiftListItem", parent)
    {
        GameObject gameObject = UIObject;
        Item = gameObject.GetComponent<UIWidget>();
        UIEventListener.Get(gameObject).onClick = (GameObject go) => callback(this);
    }

    public UIWidget Item { get; private set; }

    public object Data
    {
        get { return _gift; }
        set
        {
            _gift = value as GiftData;
            UIObject.GetComponent<UIPrefabLoader>().Prefab = _gift != null ? _gift.Prefab : null;
            UIObject.Grayscale(_gift != null && _gift.State != 0);
        }
    }

    public int Index { get; set; }

    public int Total { get; set; }
}
