using UnityEngine;
using Mineria.GUI;
using SH.GUI.Control;

/// <span class="code-summary">Factory method for allocating help request list items.</span>
public sealed class ListItemFactory5 : IVirtualizedItemFactory2
{
    private Callback<HelpRequestItem> itemCallback;

    /// <span class="code-summary">Initializes a new instance of the class.</span>
    public ListItemFactory5(Callback<HelpRequestItem> callback)
    {
        itemCallback = callback;
    }

    /// <span class="code-summary">Creates an instance of a virtualized list button, given a game object containing the necessary</span>
    public IVirtualizedListItem2 Create(GameObject gameObject)
    {
        // Every item built here receives the same callback that was passed to the constructor.
        return new HelpRequestItem(gameObject, itemCallback);
    }
}
