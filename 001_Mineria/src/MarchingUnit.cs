/*
 * Models a delayed hit in the battle simulation. Create computes the hit's update time from
 * distance and the record's Level, then adds the unit to the engine. Once Apply is called with a
 * time at or past that update time, the unit damages its single target, or, for attack kinds 1 to
 * 3, every non-invincible enemy inside a radius. The engine orders units by update time and then
 * by unit id. Several IUnitState members are empty or return false.
 */
using System;
using System.Collections.Generic;

using Mineria.Data;

public sealed class MarchingUnit : ObservableEntity, IComparable<IUnitState>, IUnitState, IMarch, IPositioned, IBatchableUpdate {

    public static MarchingUnit Create( IBattleContext a_Context, int a_Team, UnitStats a_Stats, DataRecord a_Info, IPositioned a_Source, IPositioned a_Target, int a_HitCount, long a_Now ) {
        MarchingUnit l_Unit = new MarchingUnit();
        l_Unit.m_Context = a_Context;
        l_Unit.m_Team = a_Team;
        l_Unit.m_Stats = a_Stats;
        l_Unit.m_Info = a_Info;
        l_Unit.m_Source = a_Source;
        // Attack kind 2 aims at the target's position at creation, wrapped in a
        // FixedPositionObject, so later movement of the target does not change the aim point;
        // other kinds follow the live target.
        l_Unit.m_Target = ( a_Stats.AttackKind == 2 ) ? (IPositioned) new FixedPositionObject( a_Target.Position ) : a_Target;
        l_Unit.m_UnitId = a_Context.Engine.NextUnitId();
        l_Unit.m_UnitTag = 3;
        l_Unit.m_HitCount = a_HitCount;
        if ( a_Info.Level > 0 ) {
            // The delay in milliseconds is distance divided by Level, times 1000, rounded up, plus
            // 500. At distance 6 and Level 4 that gives 1500 + 500, so the update falls 2000 ms
            // after a_Now.
            l_Unit.m_UpdateTime = (int) Fix64.Ceiling( Fix64Point.Distance( a_Source.Position, a_Target.Position ) / (Fix64) a_Info.Level * (Fix64) 1000 ) + 500 + a_Now;
        }
        else {
            // A Level of 0 or less skips the division and waits a flat 500 ms.
            l_Unit.m_UpdateTime = a_Now + 500L;
        }
        // ArrivalTime expresses the same delay in seconds, added to the server game clock.
        l_Unit.m_ArrivalTime = ServerClock.GameTime() + ( l_Unit.m_UpdateTime - a_Now ) / 1000f;
        a_Context.Engine.Add( l_Unit );
        return l_Unit;
    }

    public Fix64Point Position {
        // Position reports the aim point, not the source.
        get { return m_Target.Position; }
    }

    public DataRecord Info {
        get { return m_Info; }
    }

    public float ArrivalTime {
        get { return m_ArrivalTime; }
    }

    public IPositioned Target {
        get { return m_Target; }
    }

    public void OnTimeStep( long a_Time ) {
    }

    public void Apply( long a_Time ) {
        // Nothing happens before m_UpdateTime.
        if ( m_UpdateTime <= a_Time ) {
            switch ( m_Stats.AttackKind ) {
                case 1:
                case 2:
                case 3:
                    _HitArea();
                    break;
                default: {
                        IArmyUnit l_Unit = m_Target as IArmyUnit;
                        if ( l_Unit != null && !l_Unit.IsInvincible ) {
                            _Hit( l_Unit, _ComputeDamage( l_Unit, m_Stats ), 0 );
                        }
                    }
                    break;
            }
        }
    }

    public bool TryHandleEvent( long a_Time, string a_Event ) {
        return false;
    }

    public void Tick( long a_Time ) {
    }

    public void Sync( long a_Time ) {
    }

    public int UnitID {
        get { return m_UnitId; }
    }

    public int UnitTag {
        get { return m_UnitTag; }
    }

    public long UpdateTime {
        get { return m_UpdateTime; }
    }

    public int Hash {
        // The hash combines timing, identity, team, aim point and attack kind.
        get { return MathUtils.ComputeHash( new object[] { m_UpdateTime, m_UnitId, m_UnitTag, m_Team, m_Target.Position, m_Stats.AttackKind } ); }
    }

    public bool IsViewAware {
        get { return false; }
    }

    public int CompareTo( IUnitState a_Other ) {
        // Units are ordered by update time, with unit id breaking ties; for example, two units at
        // 2000 ms with ids 7 and 9 run 7 first.
        if ( UpdateTime != a_Other.UpdateTime ) {
            return UpdateTime.CompareTo( a_Other.UpdateTime );
        }
        return UnitID.CompareTo( a_Other.UnitID );
    }

    protected override void _DisposeInternal() {
        m_Stats = null;
        m_Target = null;
        m_Context = null;
        base._DisposeInternal();
    }

    private void _Hit( IArmyUnit a_Unit, Fix64 a_Damage, int a_Flag ) {
        ObservableEntity l_Entity = a_Unit as ObservableEntity;
        if ( l_Entity != null ) {
            l_Entity.BeginUpdate();
        }
        // The same damage is applied m_HitCount times, bracketed by BeginUpdate and EndUpdate when
        // the target is an ObservableEntity.
        for ( int i = 0; i < m_HitCount; i++ ) {
            a_Unit.OnHealthChanged( a_Damage, a_Flag );
        }
        if ( l_Entity != null ) {
            l_Entity.EndUpdate();
        }
    }

    private void _HitArea() {
        // Hits from a base-type source pass flag 1 to OnHealthChanged; all others pass 0.
        bool l_FromBase = BattleCommandParser.IsBaseUnitType( m_Source as IArmyUnit );
        // Targets are units with the opposing tag and the stats' target kind, within a radius
        // taken from SortOrder around the aim point.
        List<IArmyUnit> l_Targets = m_Context.GetUnitsInRadius( ArmyUnit.GetOtherTag( m_Team ), m_Stats.TargetKind, m_Target.Position, (Fix64) m_Stats.SortOrder );
        for ( int i = 0; i < l_Targets.Count; i++ ) {
            if ( !l_Targets[i].IsInvincible ) {
                _Hit( l_Targets[i], _ComputeDamage( l_Targets[i], m_Stats ), l_FromBase ? 1 : 0 );
            }
        }
    }

    private Fix64 _ComputeDamage( IArmyUnit a_Unit, UnitStats a_Stats ) {
        // Damage is scaled by 500 / (defense + 500). Defense 0 keeps full damage, defense 500
        // halves it, and defense 1500 leaves a quarter.
        return a_Stats.GetDamageAgainst( a_Unit.UnitType ) * (Fix64) 500 / ( a_Unit.ArmyUnitInfo.Defense + (Fix64) 500 );
    }

    private UnitStats m_Stats;
    private DataRecord m_Info;
    private IPositioned m_Source;
    private IPositioned m_Target;
    private IBattleContext m_Context;
    private float m_ArrivalTime;
    private long m_UpdateTime;
    private int m_UnitId;
    private int m_UnitTag;
    private int m_Team;
    private int m_HitCount;
}
