using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.Utils;
using fastJSON;

/// <summary>
/// Steps a battle's units in engine time (milliseconds). A command creates a unit (no unit id) or
/// goes to the unit with that id once its time has come. Units act in UpdateTime order; one whose
/// UpdateTime has not moved past the step after it acted is done and leaves the battle.
/// </summary>
public sealed class BattleEngine : DisposableObject, IUnitCollection, IUpdatable
{
    /// <summary>
    /// One timed command of a record; a record is the JSON of its commands in time order.
    /// </summary>
    public sealed class Command
    {
        [SerializedName("A")]
        public long Time;

        [SerializedName("B")]
        public int UnitId;

        [SerializedName("C")]
        public string Text;
    }

    public BattleEngine(IBattleContext context, int stepLength)
    {
        m_Factory = new BattleCommandParser(context);
        m_StepLength = stepLength;
    }

    public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

    /// <summary>
    /// Plays the record from time 0; the battle starts after readySeconds. Returns how long the
    /// battle may run from then, in milliseconds.
    /// </summary>
    public long Start(int seed, string record, string version, int readySeconds)
    {
        m_Random = new Random(seed);
        m_Replaying = true;
        m_Commands.Clear();
        if (ArmyUnit.IsVersionCurrent(version) && !string.IsNullOrEmpty(record))
            m_Commands.AddRange(JSON.FromJson<Command[]>(record));
        m_StartTime = readySeconds * 1000L;
        m_Running = true;
        m_ResetEvent.Invoke();
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateInterval.GAME);
        return GameConfig.Current.TrainingMaxTimeInterval - m_StartTime;
    }

    public void SetSpeed(int speed)
    {
        m_Speed = speed;
    }

    public void SetReadyCallback(Action callback)
    {
        m_OnReady = callback;
    }

    public void SetCompletedCallback(Action callback)
    {
        m_OnCompleted = callback;
    }

    public bool IsReady()
    {
        return m_Running && m_Now >= m_StartTime;
    }

    public long GetStartTime() { return m_StartTime; }
    public long GetCurrentTime() { return m_Now; }
    public int NextUnitId() { return ++m_LastId; }
    public long __nfffb9311406d01a8675659e0() { return m_StepLength; }
    public int __ncede217f1ff076138b923f55() { return m_Random.Next(); }
    public bool __n9f65bad70e9e9c7ca9e04c9e() { return m_Replaying; }

    public Dictionary<int, IUnitState> GetUnits(int team)
    {
        Dictionary<int, IUnitState> result = new Dictionary<int, IUnitState>();
        foreach (IUnitState each in m_Units)
        {
            if (each.UnitTag == team)
                result.Add(each.UnitID, each);
        }
        return result;
    }

    public Dictionary<int, IUnitState> __nfffb9311406d01a8675659e0(int team)
    {
        return GetUnits(ArmyUnit.GetOtherTag(team));
    }

    public void SendCommand(string command, int delay)
    {
        SendCommand(0, command, delay);
    }

    public void SendCommand(int unitId, string command, int delay)
    {
        Command each = new Command { Time = m_Now + delay, UnitId = unitId, Text = command };
        int i = m_Commands.FindIndex(c => c.Time > each.Time);
        m_Commands.Insert(i < 0 ? m_Commands.Count : i, each);
    }

    public void Add(IUnitState unit)
    {
        m_Units.Add(unit);
        _Notify(NotifyCollectionChangedAction.Add, unit);
    }

    public void Remove(IUnitState unit)
    {
        if (m_Units.Remove(unit))
            _Notify(NotifyCollectionChangedAction.Remove, unit);
    }

    /// <summary>
    /// One step per update: the updates come every 0.1 s of Time.time, which the speed already
    /// scales through Time.timeScale, so a speed of 0 alone holds the battle.
    /// </summary>
    public void OnUpdate()
    {
        if (m_Running && m_Speed > 0)
            _Step();
    }

    private void _Step()
    {
        m_Now += m_StepLength;
        while (m_Commands.Count > 0 && m_Commands[0].Time <= m_Now)
        {
            Command each = m_Commands[0];
            m_Commands.RemoveAt(0);
            if (each.UnitId == 0)
            {
                IUnitState unit = m_Factory.Create(NextUnitId(), each.Text);
                if (unit != null)
                    Add(unit);
            }
            else
            {
                IUnitState unit = m_Units.Find(u => u.UnitID == each.UnitId);
                if (unit != null)
                    unit.TryHandleEvent(m_Now, each.Text);
            }
        }
        List<IUnitState> units = new List<IUnitState>(m_Units);
        units.Sort();
        foreach (IUnitState each in units)
            each.OnTimeStep(m_Now);
        foreach (IUnitState each in units)
        {
            if (each.UpdateTime <= m_Now && m_Units.Contains(each))
            {
                each.Apply(m_Now);
                if (each.UpdateTime <= m_Now)
                    Remove(each);
            }
        }
        m_Version++;
        m_StepEvent.Invoke();
        if (!m_ReadyFired && IsReady())
        {
            m_ReadyFired = true;
            if (m_OnReady != null)
                m_OnReady();
        }
        // The battle is over when its time is up, or when no command is left and one side has no
        // army: the attacker no unit, the defender nothing but traps.
        if (IsReady() && (m_Now - m_StartTime >= GameConfig.Current.TrainingMaxTimeInterval || (m_Commands.Count == 0 && (GetUnits(1).Count == 0 || !_HasArmy(2)))))
        {
            m_Running = false;
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.GAME);
            if (m_OnCompleted != null)
                m_OnCompleted();
        }
    }

    private bool _HasArmy(int team)
    {
        foreach (IUnitState each in GetUnits(team).Values)
        {
            IArmyUnit unit = each as IArmyUnit;
            if (unit != null && !unit.ArmyUnitInfo.IsTrap)
                return true;
        }
        return false;
    }

    private void _Notify(NotifyCollectionChangedAction action, IUnitState unit)
    {
        if (CollectionChanged != null)
        {
            CollectionChangedEventArgs args = new CollectionChangedEventArgs();
            args.Action = action;
            List<IUnitState> items = new List<IUnitState> { unit };
            if (action == NotifyCollectionChangedAction.Add)
                args.NewItems = items;
            else
                args.OldItems = items;
            CollectionChanged(this, args);
        }
    }

    // The collection's listeners: steps, restarts and the unit count.
    public void AddListener(Action listener) { m_StepEvent.Register(listener); }
    public void RemoveListener(Action listener) { m_StepEvent.Unregister(listener); }
    public void AddResetListener(Action listener) { m_ResetEvent.Register(listener); }
    public void RemoveResetListener(Action listener) { m_ResetEvent.Unregister(listener); }
    public int GetCount() { return m_Units.Count; }
    public int GetSize() { return m_Units.Count; }
    public int GetCapacity() { return m_Units.Capacity; }
    public int GetVersion() { return m_Version; }

    // A battle holds no items.
    public void AddListener(UnitEventHandler handler) { throw new NotSupportedException(); }
    public void RemoveListener(UnitEventHandler handler) { throw new NotSupportedException(); }
    public void Add(InventoryItem[] items, int count, string source) { throw new NotSupportedException(); }
    public long Add(InventoryItem[] items, int count, string source, int weight) { throw new NotSupportedException(); }
    public void Add(string name, int amount) { throw new NotSupportedException(); }
    public void OnSiblingActionProcessed(int actionId, string playerName, int actionTag) { throw new NotSupportedException(); }

    protected override void _DisposeInternal()
    {
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateInterval.GAME);
        m_StepEvent.Dispose();
        m_ResetEvent.Dispose();
        m_Units.Clear();
        m_Commands.Clear();
    }

    private BattleCommandParser m_Factory;
    private List<IUnitState> m_Units = new List<IUnitState>();
    private List<Command> m_Commands = new List<Command>();
    private DisposableEvent m_StepEvent = new DisposableEvent();
    private DisposableEvent m_ResetEvent = new DisposableEvent();
    private Random m_Random = new Random(0);
    private Action m_OnReady;
    private Action m_OnCompleted;
    private long m_StepLength;
    private long m_StartTime;
    private long m_Now;
    private int m_LastId;
    private int m_Speed = 1;
    private int m_Version;
    private bool m_Running;
    private bool m_Replaying;
    private bool m_ReadyFired;
}
