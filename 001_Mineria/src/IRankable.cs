using System;

/// <summary>
/// Comparable to other IRankable values so collections of them can be sorted.
/// </summary>
public interface IRankable : IComparable<IRankable> {
    int GetId();
    int Priority();
    int Level();
    void SetCost(int value);
    int Weight();
    void SetId(int id);
    void SetState(NodeState state);
    void SetParent(IRankable other);
    int GetX();
    int GetY();
    NodeState GetState();
    IRankable GetParent();
}
