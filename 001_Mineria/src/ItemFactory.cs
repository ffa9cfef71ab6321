/*
 * Creates an ArmyListItem for each GameObject the virtualized list asks for, wiring each to one
 * shared click callback.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class ItemFactory : IVirtualizedItemFactory
{
    private Callback<ArmyListItem> _callback;
    
    public ItemFactory(Callback<ArmyListItem> callback)
    {
        _callback = callback;
    }

    public IVirtualizedListItem Create(GameObject gameObject)
    {
        return new ArmyListItem(gameObject, _callback);
    }
}
