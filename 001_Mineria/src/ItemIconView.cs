/*
 * Keeps one item and shows it through up to three optional widgets: the icon, the name and the
 * current player's owned count. Any widget passed as null is skipped.
 */
using Mineria.GUI;

/// <summary>
/// An item's icon, with its name in a label when there is one.
/// </summary>
public sealed class ItemIconView
{
    private readonly UIPrefabLoader _icon;
    private readonly UILabel _name;
    private readonly UILabel _amount;
    private GameItem _item;

    public ItemIconView(UIPrefabLoader icon, UILabel name, UILabel amount)
    {
        _icon = icon;
        _name = name;
        _amount = amount;
    }

    public GameItem dti()
    {
        return _item;
    }

    /// <summary>
    /// This form sets the item and is the same as SetData.
    /// </summary>
    public void dti(GameItem item)
    {
        SetData(item);
    }

    public void SetData(GameItem item)
    {
        _item = item;
        if (_icon != null)
            _icon.Prefab = item == null ? null : IconCatalog.Current.GetIcon(item.Id);
        if (_name != null)
            _name.text = item == null ? string.Empty : item.Name;
        if (_amount != null)
            _amount.text = item == null ? string.Empty : Player.Current.GetItemCount(item.Id).ToString();
    }
}
