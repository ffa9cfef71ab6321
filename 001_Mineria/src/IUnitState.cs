/*
 * A comparable, batch-updatable unit with an id, a tag and a hash, driven by hooks that each take
 * the current time as a long.
 */
using System;
using Mineria.Data;

public interface IUnitState : System.IComparable<IUnitState>, Mineria.Data.IBatchableUpdate {
    int Hash { get; }

    int UnitID { get; }

    int UnitTag { get; }

    long UpdateTime { get; }

    bool IsViewAware { get; }

    void OnTimeStep(long nowTicks);

    void Apply(long nowTicks);

    bool TryHandleEvent(long nowTicks, string battleSceneName);

    void Tick(long nowTicks);

    void Sync(long nowTicks);
}
