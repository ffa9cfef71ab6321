/*
 * Comparable item with X and Y, a Priority, Level and Weight, a settable cost and NodeState, and a
 * parent link read by GetParent and Last, so a chain of items can be walked back.
 */
using System;

public interface IRankable : IComparable<IRankable> {
    int GetId();
    int Priority();
    int Level();
    void Apply(int value);
    int Weight();
    void SetId(int id);
    void Apply(NodeState state);
    void Apply(IRankable other);
    void SetCost(int value);
    void SetState(NodeState state);
    void SetParent(IRankable other);
    int GetX();
    int GetY();
    NodeState GetState();
    IRankable GetParent();
    int G { set; }
    NodeState Status { get; set; }
    IRankable Last { get; set; }
    int X { get; }
    int Y { get; }
}
