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

    // The battle engine: time in milliseconds, units by id, commands carried out after a delay.
    long Start(int seed, string record, string version, int readySeconds);
    void SetSpeed(int speed);
    void SetReadyCallback(Action callback);
    void SetCompletedCallback(Action callback);
    bool IsReady();
    long GetStartTime();
    long GetCurrentTime();
    System.Collections.Generic.Dictionary<int, IUnitState> GetUnits(int team);
    void SendCommand(string command, int delay);
    void SendCommand(int unitId, string command, int delay);
    /// <summary>
    /// The length of one step.
    /// </summary>
    long __nfffb9311406d01a8675659e0();
    /// <summary>
    /// The units of the side that fights the team.
    /// </summary>
    System.Collections.Generic.Dictionary<int, IUnitState> __nfffb9311406d01a8675659e0(int team);
    /// <summary>
    /// The next number of the battle's seeded random sequence, never negative.
    /// </summary>
    int __ncede217f1ff076138b923f55();
    /// <summary>
    /// True while a stored record is replayed: its commands are already in the record.
    /// </summary>
    bool __n9f65bad70e9e9c7ca9e04c9e();
}
