using System;
using Mineria.Data;

/// <summary>
/// Every Add*Listener has a matching Remove; unsubscribing needs the same delegate that was added.
/// </summary>
public interface IUnitCollection : INotifyCollectionChanged {
    void AddListener(Action listener);
    void RemoveListener(Action listener);
    void AddResetListener(Action listener);
    void RemoveResetListener(Action listener);
    void AddListener(UnitEventHandler handler);
    void RemoveListener(UnitEventHandler handler);
    int GetCapacity();
    int GetCount();
    int GetVersion();
    int GetSize();
    /// <summary>
    /// A fresh id for a unit the battle spawns.
    /// </summary>
    int NextUnitId();
    void Add(InventoryItem[] items, int count, string source);
    /// <summary>
    /// Unlike the overload without weight, this overload returns a long.
    /// </summary>
    long Add(InventoryItem[] items, int count, string source, int weight);
    void Add(IUnitState unit);
    void Remove(IUnitState unit);
    void Add(string name, int amount);
    void OnSiblingActionProcessed(int actionId, string playerName, int actionTag);
}
