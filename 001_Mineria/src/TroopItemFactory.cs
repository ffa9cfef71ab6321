/*
 * Supplies items for a virtualized list. Each Create wraps the given GameObject in a new xl with
 * the two flags and the callback fixed at construction.
 */
using Mineria.GUI;
using UnityEngine;
using SH.Model;


public sealed class TroopItemFactory : IVirtualizedItemFactory {
    private bool primaryFlag;
    private bool secondaryFlag;
    private Callback<xl> itemCallback;

    public TroopItemFactory(bool b1, bool b2, Callback<xl> cb) {
      primaryFlag = b1;
      secondaryFlag = b2;
      itemCallback = cb;
    }

    public IVirtualizedListItem Create(GameObject a) {
      return new xl(a, primaryFlag, secondaryFlag, itemCallback);
    }
}
