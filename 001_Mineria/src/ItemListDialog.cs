/*
 * Shows an ObservableList of inventory items as one FactionView per item inside a grid child of
 * the dialog, and rebuilds the views whenever the list reports a change. Rebuild keeps the views
 * of items still present, makes views for new items and destroys the rest, so unchanged entries
 * are not recreated. _InitializeDialog must run before SetItems because Rebuild copies _views.
 * Destroying the dialog clears the list first, so its views are removed and the change
 * subscription is dropped.
 */
using Mineria.Data;
using Mineria.GUI;
using System;
using System.Collections.Generic;

public sealed partial class ItemListDialog : UIDialog
{
    private ObservableList<InventoryItem> _items;
    private Dictionary<InventoryItem, FactionView> _views;
    private DisposableEvent _selectedEvent = new DisposableEvent();

    public void RegisterHandler(ItemSelectedHandler handler)
    {
        _selectedEvent.Register(handler);
    }

    public void UnregisterHandler(ItemSelectedHandler handler)
    {
        _selectedEvent.Unregister(handler);
    }

    public ObservableList<InventoryItem> GetItems()
    {
        return _items;
    }

    public void SetItems(ObservableList<InventoryItem> items)
    {
        // Unsubscribing from the previous list first stops its later changes from rebuilding this
        // dialog.
        if (_items != null)
        {
            _items.CollectionChanged -= new EventHandler<CollectionChangedEventArgs>(OnItemsChanged);
        }
        _items = items;
        if (_items != null)
        {
            _items.CollectionChanged += new EventHandler<CollectionChangedEventArgs>(OnItemsChanged);
        }
        Rebuild();
    }

    public string GetCaption()
    {
        return MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.Get2(1990706685), StringTable.Get2(1990719329)).text;
    }

    public void SetCaption(string caption)
    {
        MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.Get2(1990706685), StringTable.Get2(1990719329)).text = caption;
    }

    public string GetHeader()
    {
        return MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.Get2(1990711622)).text;
    }

    public void SetHeader(string header)
    {
        MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.Get2(1990711622)).text = header;
    }

    private void OnItemsChanged(object sender, CollectionChangedEventArgs e)
    {
        Rebuild();
    }

    private void Rebuild()
    {
        // The copy holds the old item-to-view map; entries taken out of it are reused, and
        // whatever remains afterwards belongs to items no longer in the list.
        Dictionary<InventoryItem, FactionView> previous = new Dictionary<InventoryItem, FactionView>(_views);
        _views.Clear();

        if (_items != null)
        {
            UIGrid grid = MineriaExtensions.GetChild<UIGrid>(DialogObject, StringTable.Get2(1990692063));
            foreach (InventoryItem item in _items)
            {
                ItemEntryContext entry = new ItemEntryContext();
                entry.owner = this;
                entry.view = null;
                // Items are matched by dictionary key equality. The list must not hold the same
                // item twice, since the second Add to _views would throw.
                if (previous.ContainsKey(item))
                {
                    entry.view = previous[item];
                    previous.Remove(item);
                }
                else
                {
                    entry.view = new FactionView(grid.gameObject, 0, 0);
                    // New views start with their button disabled and route clicks through an
                    // ItemEntryContext that remembers this dialog and the view.
                    entry.view.GetButton().enabled = false;
                    entry.view.SetItem(item);
                    entry.view.AddClickHandler(new EventHandler(entry.OnViewClicked));
                }
                _views.Add(item, entry.view);
            }
            // Runs once after all views exist, so the grid lays them out together.
            grid.Reposition();
        }

        DisposeViews(previous);
    }

    private void DisposeViews(Dictionary<InventoryItem, FactionView> views)
    {
        foreach (FactionView view in views.Values)
        {
            ReferenceUtil.DestroySafely<FactionView>(view);
        }
        views.Clear();
    }

    protected void _InitializeDialog()
    {
        _animation = UIDialog.AnimationType.None;
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        _views = new Dictionary<InventoryItem, FactionView>();
    }

    protected override void _DestroyDialog()
    {
        // Passing null detaches from the list and rebuilds with no items, so every remaining view
        // is destroyed.
        SetItems(null);
        _selectedEvent.Dispose();
        base._DestroyDialog();
    }

    public static ItemListDialog Show()
    {
        return UIDialog.CreateDialog<ItemListDialog>(DialogRoot.GetHost(), StringTable.Get2(1990667805));
    }

    private sealed partial class ItemEntryContext
    {
        internal FactionView view;
        internal ItemListDialog owner;
    }

    public delegate void ItemSelectedHandler(FactionView view);
}
