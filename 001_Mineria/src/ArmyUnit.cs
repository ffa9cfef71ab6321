/*
 * Simulates one army unit or building in a fixed-point battle, where the engine drives it through
 * Apply (decide), OnTimeStep (move) and TryHandleEvent (JSON commands). Apply switches on the
 * Idle, Walk and Attack states: it searches for opponents, asks the engine for a path, or fires a
 * MarchingUnit through the listener event once the attack interval has passed. Path requests
 * finish later. The handle kept in m_PathToTargetRequestHandle makes Apply skip its decisions
 * until Report delivers the path, and ComputePath then starts walking waypoint by waypoint.
 * OnHealthChanged applies damage, moves loot and honor into the engine's ArmyLoad, and removes the
 * unit from the engine once its whole stack is dead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Data;

public sealed class ArmyUnit : ObservableEntity, IComparable<IUnitState>, INotifyPropertyChanged, IBattleReporter, IUnitState, IArmyUnit, IPositioned, IBatchableUpdate
{
  #region Constants

  public static string BATTLE_ENGINE_VERSION { 
    get {
      // Built on every read by formatting one table entry with a second entry passed twice;
      // IsVersionCurrent compares a caller's string against it with ordinal string equality.
      return string.Format(StringTable.Get2(1990716280), StringTable.Get2(1990672432), StringTable.Get2(1990672432));
    }
  }

  public static bool IsVersionCurrent(string a)
  {
    var b = a == ArmyUnit.BATTLE_ENGINE_VERSION;
    return b;
  }
  
  /// <summary>
  /// Swaps the two side tags: 1 gives 2 and 2 gives 1. Any other tag comes back unchanged, so 4
  /// gives 4. Callers use it to name the opposing side for unit searches.
  /// </summary>
  public static int GetOtherTag(int a)
  {
    var b = a;
    var c = a;
    if(c == 1)
    {
      b = 2;
    }
    else if(c == 2)
    {
      b = 1;
    }
    return b;
  }

  #endregion

  #region Properties

  /// <summary>
  /// Besides raising the change notification, the setter snapshots the new opponent's position;
  /// _HasValidOpponent later drops an opponent that has drifted 2 or more from this snapshot.
  /// Setting null keeps the old snapshot.
  /// </summary>
  public IArmyUnit Opponent { get { return m_Opponent; } set { _SetProperty(StringTable.Get2(1990714704), ref m_Opponent, value); if(m_Opponent != null) { m_OpponentPosition = (( (IPositioned) m_Opponent)).Position; } } }
  /// <summary>
  /// True only for tag 1 units that currently hold stationed troops; such camps search without the
  /// weapon-range filter and keep attacking in Apply.
  /// </summary>
  private bool _IsAttackerArmyCamp { get { bool b; if(UnitTag == 1) { b = m_StationUnitsAmount > 0; }else { b = false; } return b; } }
  /// <summary>
  /// Path callback: the list is stored and then consumed in place, because _Action_Walk removes
  /// each waypoint as it is reached. ComputePath clears the pending handle so that Apply resumes
  /// its decisions.
  /// </summary>
  public void Report(System.Object context, long time, System.Collections.Generic.List<Mineria.Data.Fix64Point> path) { m_CurrentPath = path; ComputePath(time); }

  #endregion

  #region Protected Fields

  private IArmyUnit m_Opponent;
  private Mineria.Data.Fix64Point m_OpponentPosition;
  private IBattleContext m_Engine;
  /// <summary>
  /// Time of the last fired attack. Apply fires again only once AttackInterval has passed since it,
  /// and the value also feeds Hash.
  /// </summary>
  private long m_LastAttackTime;
  /// <summary>
  /// Troop groups set by a kind 3 event; m_StationUnitsAmount is the sum of their Amount values and
  /// drops as troops are sent out.
  /// </summary>
  private SH.Model.Troop[] m_StationUnits;
  private long m_StationUnitsAmount;
  /// <summary>
  /// Non-null while a path request is outstanding; Apply skips its state switch until ComputePath
  /// or _ResetPathRequest clears it.
  /// </summary>
  private object m_PathToTargetRequestHandle;
  protected bool isUpgrading;
  protected int unitType;
  protected int unitLevel;
  protected int unitAmount;
  protected int aliveUnitAmount;
  protected ArmyRenderData armyViewInfo;
  protected UnitStats armyUnitInfo;
  protected bool isSelected;
  protected long capacity;
  /// <summary>
  /// Health reserve for the stacked units. Damage modes 1 and 2 drain it, and when health hits zero
  /// with more than one unit alive, health is refilled from it.
  /// </summary>
  protected Mineria.Data.Fix64 unitHealthRemaining;
  protected Mineria.Data.Fix64 health;
  protected float honor;
  private LootRecord m_BuildingData;
  protected UnitState action;
  protected IPositioned target;
  protected float arrivalTime;
  private System.Collections.Generic.List<Mineria.Data.Fix64Point> m_CurrentPath;
  private Mineria.Data.Fix64Point m_Position;
  protected int unitId;
  protected int unitTag;
  protected long updateTime;

  #endregion

  #region Protected Events

  /// <summary>
  /// Listeners added through RegisterListener receive each attack's MarchingUnit; the event is
  /// disposed in _DisposeInternal.
  /// </summary>
  private Mineria.Data.DisposableEvent m_ListenerEvent = new Mineria.Data.DisposableEvent();

  #endregion

  #region Constructors
  
  /// <summary>
  /// a is the id, b the side tag, c the type, d the level, e the stack size (both total and alive),
  /// h and i the integer grid position, j the capacity, k the upgrading flag, l the optional
  /// building record and m the battle context.
  /// </summary>
  public ArmyUnit(int a, int b, int c, int d, int e, ArmyRenderData f, UnitStats g, int h, int i, long j, bool k, LootRecord l, IBattleContext m)
  {
    unitId                      = a;
    unitTag                     = b;
    unitType                    = c;
    unitLevel                   = d;
    unitAmount                  = e;
    aliveUnitAmount             = e;
    armyViewInfo                = f;
    armyUnitInfo                = g;
    isUpgrading                 = k;
    m_BuildingData              = l;
    m_Engine                    = m;
    action                      = UnitState.Idle;
    arrivalTime                 = 0.0f;
    m_Position                  = new Mineria.Data.Fix64Point(h, i);
    // With a building record, the starting health comes from its TargetId; otherwise it comes from
    // the stats' UnitHealth. Current health starts equal to the reserve.
    unitHealthRemaining         = l != null ? (Mineria.Data.Fix64) l.TargetId : armyUnitInfo.UnitHealth;
    health                      = unitHealthRemaining;
    capacity                    = j;
    target                      = null;
    m_Opponent                  = null;
    updateTime                  = 0;
    m_LastAttackTime            = 0;
    m_StationUnits              = null;
    m_StationUnitsAmount        = 0;
    m_PathToTargetRequestHandle = null;

    // Must stay last: _UpdateHonor reads m_Engine, the type, the level and the tag, which are
    // assigned above.
    _UpdateHonor();
  }

  #endregion
  
  #region Interface IPositioned

  public void RegisterListener(ArmyMoveHandler a)
  {
    m_ListenerEvent.Register(a);
  }

  public void RemoveListener(ArmyMoveHandler a)
  {
    m_ListenerEvent.Unregister(a);
  }

  public bool IsUpgrading { get { return isUpgrading; } }
  public int UnitType { get { return unitType; } }
  public int UnitLevel { get { return unitLevel; } }
  public int UnitAmount { get { return unitAmount; } }
  public int AliveUnitAmount { get { return aliveUnitAmount; } }
  /// <summary>
  /// Tag 1 maps to User and tag 2 to Enemy; any other tag, such as 4, maps to None.
  /// </summary>
  public OwnerKind OwnerType
  {
    get {
      OwnerKind a = OwnerKind.None;
      if(unitTag == 1)
      {
        a = OwnerKind.User;
      }
      else if(unitTag == 2)
      {
        a = OwnerKind.Enemy;
      }
      return a;
    }
  }
  public ArmyRenderData ArmyViewInfo { get { return armyViewInfo; } }
  public UnitStats ArmyUnitInfo { get { return armyUnitInfo; } }
  /// <summary>
  /// Traps and units holding stationed troops are invincible. Any other unit is invincible only if
  /// it is type 60 while the engine's unit dictionary for its tag holds more than one entry.
  /// </summary>
  public bool IsInvincible
  {
    get {
      bool a = true;
      if(!armyUnitInfo.IsTrap && (m_StationUnits == null || m_StationUnitsAmount <= 0))
      {
        a = UnitType == 60 && m_Engine.Engine.__nfffb9311406d01a8675659e0(UnitTag).Count > 1;
      }
      return a;
    }
  }
  public bool HasStationedUnits { get { return m_StationUnitsAmount > 0; } }
  public bool IsSelected { get { return isSelected; } set { _SetProperty(StringTable.Get2(1990672619), ref isSelected, value); } }
  public long Capacity { get { return capacity; } }
  public Mineria.Data.Fix64 Health { get { return health; } }
  public float Honor { get { return honor; } }
  public bool ShowArmyCampOnIdle { get { return false; } }
  public bool ShowLoadingCircle { get { return false; } }
  public LootRecord BuildingData { get { return m_BuildingData; } }
  public UnitState Action { get { return action; } }
  public IPositioned Target { get { return target; } }
  public float ArrivalTime { get { return arrivalTime; } }

  /// <summary>
  /// a is the damage and b a mode. Mode 0 touches only health. Mode 1 also takes the whole damage
  /// from the reserve. Mode 2 first divides the damage by the alive count, so 30 against 3 units
  /// becomes 10, and that divided value is also what reaches health and loot.
  /// </summary>
  public void OnHealthChanged(Mineria.Data.Fix64 a, int b)
  {
    long c;
    long d;
    long f;
    float k;
    RecordRange l;
    int e = b;
    if(e == 0)
    {
    }
    else if(e == 1)
    {
      // Both operands are truncated to int, so the reserve never goes below zero here: a reserve
      // of 5.5 hit for 8 loses 5 and keeps 0.5.
      unitHealthRemaining -= (Mineria.Data.Fix64) Math.Min((int)unitHealthRemaining, (int)a);
    }
    else if(e == 2)
    {
      if(aliveUnitAmount > 0)
      {
        a = a / (Mineria.Data.Fix64) aliveUnitAmount;
      }
      unitHealthRemaining -= (Mineria.Data.Fix64) Math.Min((int)unitHealthRemaining, (int)a);
    }
    // Clamping to current health keeps health from going negative and keeps the loot fraction
    // a/Health at or below 1.
    a = Mineria.Data.Fix64.Min(a, health);
    // This runs before health is reduced below, so the loot fraction uses pre-hit health. A
    // killing blow, where a equals Health, takes all of the remaining stock up to the free load.
    if(BattleCommandParser.IsBaseUnitType((IArmyUnit) this) && Health > Mineria.Data.Fix64.Zero && BuildingData != null && BuildingData.Loot != null)
    {
      if(BuildingData.Loot.Crystal > 0)
      {
        // Example: damage 25, health 100, Crystal 400 and 60 free load gives 0.25 × 400 = 100,
        // capped to 60. The same amount is added to the army load and removed from the building.
        c = ComputeLoot(a, Health, BuildingData.Loot.Crystal, m_Engine.ArmyLoad.ResourceLoad - m_Engine.ArmyLoad.Crystal);
        if(c > 0)
        {
          m_Engine.ArmyLoad.Crystal += c;
          _SetProperty(StringTable.Get2(1990697068), ref BuildingData.Loot.Crystal, BuildingData.Loot.Crystal - c);
        }
      }
      if(BuildingData.Loot.Mithril > 0)
      {
        d = ComputeLoot(a, Health, BuildingData.Loot.Mithril, m_Engine.ArmyLoad.ResourceLoad - m_Engine.ArmyLoad.Mithril);
        if(d > 0)
        {
          m_Engine.ArmyLoad.Mithril += d;
          _SetProperty(StringTable.Get2(1990697086), ref BuildingData.Loot.Mithril, BuildingData.Loot.Mithril - d);
        }
      }
      if(BuildingData.Loot.Gold > 0)
      {
        f = ComputeLoot(a, Health, BuildingData.Loot.Gold, m_Engine.ArmyLoad.GoldLoad - m_Engine.ArmyLoad.Gold);
        if(f > 0)
        {
          m_Engine.ArmyLoad.Gold += f;
          _SetProperty(StringTable.Get2(1990696960), ref BuildingData.Loot.Gold, BuildingData.Loot.Gold - f);
        }
      }
    }
    // Health drops by the clamped damage and raises the change notification.
    _SetProperty(StringTable.Get2(1990662932), ref health, health - a);
    if(health <= Mineria.Data.Fix64.Zero)
    {
      // Honor for a kill: non-base units use the eyy value of their base type's cell, while base
      // units count only for tag 2 defense records, using fbb. Both are scaled by
      // AttackerPowerToHonorRatio.
      k = 0.0f;
      if(!BattleCommandParser.IsBaseUnitType((IArmyUnit) this))
      {
        k = m_Engine.GetUnitCell(BattleCommandParser.ToBaseUnitType(UnitType), UnitLevel, UnitTag).eyy * m_Engine.AttackerPowerToHonorRatio;
      }
      else if(UnitTag == 2)
      {
        l = m_Engine.GetUnitRecord(UnitType, UnitLevel, UnitTag);
        if(l != null && l.IsDefense)
        {
          k = l.fbb * m_Engine.AttackerPowerToHonorRatio;
        }
      }
      // One unit of the stack dies: alive drops by one, and health is refilled from the reserve.
      // Only tag 2 units add the honor of one unit.
      if(aliveUnitAmount > 1 && unitHealthRemaining > Mineria.Data.Fix64.Zero)
      {
        if(UnitTag == 2)
        {
          m_Engine.ArmyLoad.Honor += k;
        }
        _SetProperty(StringTable.Get2(1990673356), ref aliveUnitAmount, aliveUnitAmount - 1);
        _SetProperty(StringTable.Get2(1990662932), ref health, unitHealthRemaining);
      }
      else
      {
        // The whole stack dies. Tag 2 units add honor for every unit still counted, so k 2 with 3
        // alive adds 6. The time is stamped before the engine removes the unit.
        if(UnitTag == 2)
        {
          m_Engine.ArmyLoad.Honor += k * aliveUnitAmount;
        }
        _SetProperty(StringTable.Get2(1990673356), ref aliveUnitAmount, 0);
        _SetProperty(StringTable.Get2(1990662932), ref health, (Mineria.Data.Fix64) 0);
        updateTime = m_Engine.Engine.GetCurrentTime();
        m_Engine.Engine.Remove((IUnitState) this);
      }
    }
  }

  /// <summary>
  /// a is the damage, b the health, c the stock and d the free load. The result lies between 0 and
  /// d, so a full or over-full load (d ≤ 0) yields 0. The only caller guards b &gt; 0.
  /// </summary>
  private long ComputeLoot(Mineria.Data.Fix64 a, Mineria.Data.Fix64 b, long c, long d)
  {
    return System.Math.Max(0L, System.Math.Min(d, (long) (a / b * (Mineria.Data.Fix64) c)));
  }

  public void UpdateMovement()
  {
  }

  #endregion

  #region Interface IUnitState

  public Mineria.Data.Fix64Point Position { get { return m_Position; } }
  public int UnitID { get { return unitId; } }
  public int UnitTag { get { return unitTag; } }
  public long UpdateTime { get { return updateTime; } }
  public bool IsViewAware { get { return true; } }
  /// <summary>
  /// Folds ten state values into one value through MathUtils.ComputeHash; when there is no target,
  /// a default point stands in for the target position. A new state field that must affect the hash
  /// needs a slot here and a larger array.
  /// </summary>
  public int Hash
  {
    get {
      object[] b = new object[10];
      b[0] = updateTime;
      b[1] = unitId;
      b[2] = unitTag;
      b[3] = unitType;
      b[4] = action;
      b[5] = m_Position;
      b[6] = health;
      b[7] = m_LastAttackTime;
      var c = m_BuildingData == null ? 0 : m_BuildingData.Hash;
      b[8] = c;
      b[9] = target != null ? target.Position : new Mineria.Data.Fix64Point();
      var a = MathUtils.ComputeHash(b);
      return a;
    }
  }

  #endregion
  
  #region Interface IBatchableUpdate

  public void Tick(long a)
  {
  }
  /// <summary>
  /// Drops any outstanding path request so the next Apply decides afresh.
  /// </summary>
  public void Sync(long a)
  {
    _ResetPathRequest();
  }
  /// <summary>
  /// Only the Walk state changes position per step; Idle and Attack leave it as is.
  /// </summary>
  public void OnTimeStep(long a)
  {
    switch (action)
    {
      case UnitState.Idle:
        break;
      case UnitState.Walk:
        _UpdateWalkPosition(a);
        break;
      case UnitState.Attack:
        break;
    }
  }
  /// <summary>
  /// Dead units do nothing. Live units first push updateTime ahead by the engine's step value, and
  /// tag 4 units stop there.
  /// </summary>
  public void Apply(long a)
  {
    if(health > Mineria.Data.Fix64.Zero)
    {
      updateTime = a + m_Engine.Engine.__nfffb9311406d01a8675659e0();
    
      if(unitTag == 4)
      {
        return;
      }
      
      // While a handle remains set after this call, the state switch below is skipped for this
      // step.
      if(m_PathToTargetRequestHandle != null)
      {
        m_Engine.__n0f52892d88b7cd93d526ed12(m_PathToTargetRequestHandle);
      }
      if(m_PathToTargetRequestHandle == null) {
        switch (action)
        {
          case UnitState.Idle:
            // An armed unit that is not upgrading attacks a remembered opponent if it is still
            // alive and in range, and otherwise runs the fallback chain in _MoveInAttackRangeOf.
            // Unarmed units search only while holding stationed troops.
            if (armyUnitInfo.AttackPower > Mineria.Data.Fix64.Zero)
            {
              if(!isUpgrading)
              {
                if(Opponent != null)
                {
                  if(_IsInWeaponRange(Opponent) && Opponent.Health > Mineria.Data.Fix64.Zero)
                  {
                    _HandleAttackMove(Opponent, a);
                  }
                  // The opponent is cleared whether or not an attack started, so the next idle
                  // step searches afresh.
                  Opponent = null;
                }
                else
                {
                  _MoveInAttackRangeOf(a);
                }
              }
            }
            else 
            {
              if(m_StationUnitsAmount > 0)
              {
                _SearchOpponent(a);
              }
            }
          break;
          
          case UnitState.Walk:
            // Decisions are made only while the unit stands on a cell the defender grid holds.
            if(_IsMovableGridPosition(Position))
            {
              if(Opponent != null)
              {
                // The opponent is lost when it has died, become invincible or moved 2 or more from
                // its snapshot. The unit then retargets, or goes idle if nothing is found.
                if (!_HasValidOpponent())
                {
                  Opponent = null;
                  
                  if(!_MoveInAttackRangeOf(a))
                  {
                    _ReturnToIdle();
                  }
                }
                else if(_IsInWeaponRange(Opponent))
                {
                  _HandleAttackMove(Opponent, a);
                  Opponent = null;
                }
              }
              else
              {
                // With no opponent, the unit attacks anything in weapon range; otherwise it heads
                // for the nearest target, but only if armyUnitInfo.UnitLevel, which the walking
                // code uses as speed, is positive.
                if(_SearchOpponent(a) == false && armyUnitInfo.UnitLevel > 0)
                {
                  _MoveInWalkRangeOf(a, -1);
                }
              }
            }
          break;
          
          case UnitState.Attack:
          
            // The attack continues only for traps, attacker camps with troops, or a target that is
            // still a live, non-invincible army unit in weapon range.
            if(armyUnitInfo.IsTrap || _IsAttackerArmyCamp || _OpponentIsAnArmy())
            {
              // Rate gate: with the last attack at 1000 and an interval of 500, the next shot
              // fires at time 1500 or later.
              if(m_LastAttackTime + armyUnitInfo.AttackInterval <= a)
              {
                m_LastAttackTime = a;
              
                updateTime = a + armyUnitInfo.AttackInterval;
                if(armyUnitInfo.AttackPower > Mineria.Data.Fix64.Zero)
                {
                  // Listeners get a MarchingUnit with this unit as source, the current target as
                  // destination and the alive count as its size. Traps then reset updateTime to
                  // the current time.
                  m_ListenerEvent.Invoke((object) this, (object) MarchingUnit.Create(m_Engine, unitTag, armyUnitInfo, m_Engine.__n0f52892d88b7cd93d526ed12(armyViewInfo.gyh), (IPositioned) this, target, AliveUnitAmount, a));
                  if(armyUnitInfo.IsTrap)
                  {
                    updateTime =  a;
                  }
                }
                else if(m_StationUnitsAmount <= 0 || !_SendStationUnitsTowardsRunawayUnit())
                {
                  _ReturnToIdle();  
                }
              }
            }
            else
            {
              _ReturnToIdle();
            }
          break;
        }
      }
    }
  }
  /// <summary>
  /// Parses the JSON payload into ArmyData. Kind 0 moves a mobile unit to x,y; kind 1 attacks a
  /// unit by id; kind 3 replaces the troops of a station. Returns true only when the unit acted.
  /// Kinds 0 and 1 push updateTime even when ignored, and kind 3 does so only when accepted.
  /// </summary>
  public bool TryHandleEvent(long a, string b)
  {
    ArmyData c;
    var d = false;
    c = fastJSON.JSON.FromJson<ArmyData>(b);
    if(c != null)
    {
      switch (c.kind)
      {
        
        case 0:
          if(armyUnitInfo.UnitLevel > 0)
          {
            _MoveInWalkRange(c.x, c.y, null, a);
            d = true;
          }
          updateTime = a + m_Engine.Engine.__nfffb9311406d01a8675659e0();
          break;
          
        case 1:
          if(armyUnitInfo.AttackPower > Mineria.Data.Fix64.Zero)
          {
            _AttackUnitById(c.unitId, a);
            d = true;
          }
          updateTime = a + m_Engine.Engine.__nfffb9311406d01a8675659e0();
          break;
          
        case 3:
          if(ArmyUnitInfo.IsArmyStation)
          {
            m_StationUnits = c.troops;
            m_StationUnitsAmount = 0;
            // The total is rebuilt from scratch, so a repeated event replaces the stationed troops
            // rather than adding to them.
            foreach(var each in m_StationUnits)
            {
              m_StationUnitsAmount += each.Amount;
            }
            _UpdateHonor();
            updateTime = a + m_Engine.Engine.__nfffb9311406d01a8675659e0();
            d = true;
          }
          break;
          
        default: break;
      }
    }
    return d;
  }

  #endregion
  
  #region Interface IBattleReporter

  /// <summary>
  /// Orders units by UpdateTime, then by UnitID: two units at time 500 with ids 3 and 7 give a
  /// negative result for id 3.
  /// </summary>
  public int CompareTo(IUnitState a)
  {
    int b;
    if(UpdateTime != a.UpdateTime)
    {
      var c = UpdateTime;
      b = c.CompareTo(a.UpdateTime);
    }
    else
    {
      var c = UnitID;
      b = c.CompareTo(a.UnitID);
    }
    return b;
  }

  #endregion

  #region Observable implementation

  /// <summary>
  /// Listeners are released before the base disposal runs.
  /// </summary>
  protected override void _DisposeInternal()
  {
    m_ListenerEvent.Dispose();
    base._DisposeInternal();
  }

  #endregion

  #region Methods

  /// <summary>
  /// Only base unit types carry honor. A station sums Amount × eyy × ratio over its non-null troop
  /// groups, any other base unit uses fbb × ratio if its record is a defense, and non-base units
  /// get 0.
  /// </summary>
  protected void _UpdateHonor()
  {
    var a = 0.0f;
    if(BattleCommandParser.IsBaseUnitType((IArmyUnit) this))
    {
      if(ArmyUnitInfo.IsArmyStation && m_StationUnits != null)
      {
        for(int b = 0; b < m_StationUnits.Length; b++)
        {
          if(m_StationUnits[b] != null)
          {
            a += m_StationUnits[b].Amount * m_Engine.GetUnitCell(m_StationUnits[b].Type, m_StationUnits[b].Level, UnitTag).eyy * m_Engine.AttackerPowerToHonorRatio;
          }
        }
      }
      else
      {
        var d = m_Engine.GetUnitRecord(UnitType, UnitLevel, UnitTag);
        if(d.IsDefense)
        {
          a = d.fbb * m_Engine.AttackerPowerToHonorRatio;
        }
      }
    }
    _SetProperty(StringTable.Get2(1990697040), ref honor, a);
  }

  /// <summary>
  /// Fallback chain: attack anything already in weapon range. Mobile units then walk toward the
  /// nearest target, and failing that pick a random cell or a random defender.
  /// </summary>
  protected bool _MoveInAttackRangeOf(long a)
  {
    var b = _SearchOpponent(a);
    if(!b && armyUnitInfo.UnitLevel > 0)
    {
      b = _MoveInWalkRangeOf(a, -1);
      if(!b)
      {
        b = _TryLookingForOtherTargets(a);
      }
    }
    return b;
  }

  /// <summary>
  /// Called when a waypoint is reached. It pops the next waypoint as a fixed target and sets Walk,
  /// and an empty or missing path returns the unit to Idle.
  /// </summary>
  protected void _Action_Walk(long a)
  {
    if(m_CurrentPath != null && m_CurrentPath.Count > 0)
    {
      var b = m_CurrentPath[0];
      m_CurrentPath.RemoveAt(0);
      _SetProperty(StringTable.Get2(1990706914), ref action, UnitState.Walk);
      _SetProperty<IPositioned>(StringTable.Get2(1990672805), ref target, new FixedPositionObject(b));
      _RecomputeArrivalTime();
    }
    else
    {
      _ReturnToIdle();
    }
  }

  /// <summary>
  /// The fraction moved per step is speed × step value / (1000 × distance). With speed 2, step 100
  /// and distance 5 that gives 0.04, a step of 0.2 along the line. A fraction of 1 or more, or zero
  /// distance, snaps to the waypoint and takes the next one.
  /// </summary>
  protected void _UpdateWalkPosition(long a)
  {
    if(armyUnitInfo.UnitLevel > 0 && Target != null)
    {
      bool b = true;
      Mineria.Data.Fix64 c = (Mineria.Data.Fix64) 1000 * Mineria.Data.Fix64Point.Distance(Position, Target.Position);
      if(c > Mineria.Data.Fix64.Zero)
      {
        Mineria.Data.Fix64 d = (Mineria.Data.Fix64) armyUnitInfo.UnitLevel * (Mineria.Data.Fix64) m_Engine.Engine.__nfffb9311406d01a8675659e0() / c;
        if(d < Mineria.Data.Fix64.One)
        {
          _SetProperty(StringTable.Get2(1990698286), ref m_Position, Mineria.Data.Fix64Point.Lerp(Position, Target.Position, d));
          b = false;
        }
      }
      if(b)
      {
        _SetProperty(StringTable.Get2(1990698286), ref m_Position, Target.Position);
        _Action_Walk(a);
      }
    }
  }

  protected void _RecomputeArrivalTime()
  {
    if(armyUnitInfo.UnitLevel > 0 && Target != null)
    {
      // The arrival time is the clock plus 0.1 plus the leg time rounded up to a tenth. Distance 5
      // at speed 2 gives 2.5, so the arrival is the clock plus 2.6. It covers only the current
      // leg.
      _SetProperty(StringTable.Get2(1990673362), ref arrivalTime, ServerClock.jxh() + 0.1f + (float) Mineria.Data.Fix64.Ceiling(Mineria.Data.Fix64Point.Distance(Position, Target.Position) / (Mineria.Data.Fix64) armyUnitInfo.UnitLevel * (Mineria.Data.Fix64) 10) / 10.0f);
    }
  }

  /// <summary>
  /// Fixed-position targets, used for walking and traps, are not army units, so they yield false
  /// here.
  /// </summary>
  protected bool _OpponentIsAnArmy()
  {
    var a = false;
    if(target != null)
    {
      var b = target as IArmyUnit;
      if(b != null )
      {
        a = !b.IsInvincible && b.Health > Mineria.Data.Fix64.Zero && _IsInWeaponRange(b);
      }
    }
    return a;
  }

  protected bool _HasValidOpponent()
  {
    var b = false;
    if(m_Opponent != null)
    {
      b = !m_Opponent.IsInvincible && (m_Opponent.Health > Mineria.Data.Fix64.Zero && Mineria.Data.Fix64Point.Distance(((IPositioned) m_Opponent).Position, m_OpponentPosition) < (Mineria.Data.Fix64) 2);
    }
    return b;
  }

  /// <summary>
  /// The weapon circle has radius Range + 0.25 around this unit. It is tested against a square
  /// SlotCount wide, centered on the target's truncated position, so a target at (5.7, 3.2) is
  /// centered at (5, 3).
  /// </summary>
  protected bool _IsInWeaponRange(IArmyUnit a)
  {
    var b = new Mineria.Data.Fix64Circle();
    b.Center = Position;
    b.Radius = (Mineria.Data.Fix64) armyUnitInfo.Range + (Mineria.Data.Fix64) 0.25f;
    var c = new Mineria.Data.Fix64Rect();
    c.Center = new Mineria.Data.Fix64Point((int) ( (IPositioned) a).Position.X, (int) ( (IPositioned) a).Position.Y);
    c.Width = (Mineria.Data.Fix64) a.ArmyUnitInfo.SlotCount;
    c.Height = (Mineria.Data.Fix64) a.ArmyUnitInfo.SlotCount;
    var d = b.IntersectWith(c);
    return d;
  }

  /// <summary>
  /// Builds the target's square footprint and picks a point on the edge facing 'my'. Engine values
  /// taken modulo 2 choose between two edges, and taken modulo SlotCount give the offset along the
  /// edge.
  /// </summary>
  protected Mineria.Data.Fix64Point _GetNearestInGridPosition(IPositioned my, IArmyUnit target)
  {
    var a = new Mineria.Data.Fix64Rect();
    {
      var b = new Mineria.Data.Fix64Rect();
      b.Center = ( (IPositioned) target).Position;
      b.Width = (Mineria.Data.Fix64) target.ArmyUnitInfo.SlotCount;
      b.Height = (Mineria.Data.Fix64) target.ArmyUnitInfo.SlotCount;
      a = b;
    }
    Mineria.Data.Fix64Point c;
    // The default is the left/top corner. It survives when 'my' is horizontally within the
    // footprint and vertically between Bottom and Top.
    c = new Mineria.Data.Fix64Point(a.Left, a.Top);
    if(((IPositioned) my).Position.X < a.Left)
    {
      if(((IPositioned) my).Position.Y < a.Bottom)
      {
        if(m_Engine.Engine.__ncede217f1ff076138b923f55() % 2 == 0)
        {
          c = new Mineria.Data.Fix64Point(a.Left, a.Bottom + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount));
        }
        else
        {
          c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount), a.Bottom);
        }
      }
      else if(((IPositioned) my).Position.Y < a.Top)
      {
        c = new Mineria.Data.Fix64Point(a.Left, a.Bottom + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount));
      }
      else
      {
        if(m_Engine.Engine.__ncede217f1ff076138b923f55() % 2 == 0)
        {
          c = new Mineria.Data.Fix64Point(a.Left, a.Bottom + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount));
        }
        else
        {
          c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount), a.Top);
        }
      }
    }
    else if(((IPositioned) my).Position.X < a.Right)
    {
      if(((IPositioned) my).Position.Y < a.Bottom)
      {
        c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount), a.Bottom);
      }
      else if(((IPositioned) my).Position.Y > a.Top)
      {
        c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount), a.Top);
      }
    }
    else if(((IPositioned) my).Position.Y < a.Bottom)
    {
      if(m_Engine.Engine.__ncede217f1ff076138b923f55() % 2 == 0)
      {
        c = new Mineria.Data.Fix64Point(a.Right, a.Bottom + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount));
      }
      else
      {
        c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount), a.Bottom);
      }
    }
    else if(((IPositioned) my).Position.Y < a.Top)
    {
      c = new Mineria.Data.Fix64Point(a.Right, a.Bottom + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount));
    }
    else
    {
      if(m_Engine.Engine.__ncede217f1ff076138b923f55() % 2 == 0)
      {
        c = new Mineria.Data.Fix64Point(a.Right, a.Bottom + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount));
      }
      else
      {
        c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) (m_Engine.Engine.__ncede217f1ff076138b923f55() % target.ArmyUnitInfo.SlotCount), a.Top);
      }
    }

    // Fallback: for each offset from 0 to SlotCount − 1, the left, right, bottom and top edges are
    // tried in that order, and the first movable cell wins. If none is movable, the target's own
    // position is used.
    if(!_IsMovableGridPosition(c))
    {
      for(int i = 0; i < target.ArmyUnitInfo.SlotCount; i++)
      {
        c = new Mineria.Data.Fix64Point(a.Left, a.Bottom + (Mineria.Data.Fix64) i);
        if(_IsMovableGridPosition(c))
        {
          break;
        }
        c = new Mineria.Data.Fix64Point(a.Right, a.Bottom + (Mineria.Data.Fix64) i);
        if(_IsMovableGridPosition(c))
        {
          break;
        }
        c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) i, a.Bottom);
        if(_IsMovableGridPosition(c))
        {
          break;
        }
        c = new Mineria.Data.Fix64Point(a.Left + (Mineria.Data.Fix64) i, a.Top);
        if(_IsMovableGridPosition(c))
        {
          break;
        }
      }
    }
    if(!_IsMovableGridPosition(c))
    {
      c = ( (IPositioned) target).Position;
    }
    return c;
  }

  protected void _ReturnToIdle()
  {
    _SetProperty(StringTable.Get2(1990706914), ref action, UnitState.Idle);
  }

  /// <summary>
  /// Ascending by Range, then by Health, then by UnitID, so sorting puts the shortest range and
  /// lowest health first. The id tie-break keeps the order total.
  /// </summary>
  private static int _CompareTargetValue(IArmyUnit target, IArmyUnit opponent)
  {
    if(target.ArmyUnitInfo.Range != opponent.ArmyUnitInfo.Range)
    {
      return target.ArmyUnitInfo.Range.CompareTo(opponent.ArmyUnitInfo.Range);
    }
    else if(target.Health != opponent.Health)
    {
      return target.Health.CompareTo(opponent.Health);
    }
    else
    {
      return ( (IUnitState) target).UnitID.CompareTo( ( (IUnitState) opponent).UnitID);
    }
  }
  /// <summary>
  /// Requires troops and a unit count below MaxUnitsOnBattleField. The start index is an engine
  /// value modulo the group count, and the scan wraps to the first group with troops. Example: 3
  /// groups, start 2, group 2 empty, group 0 has 7, limit 5 sends 5 and leaves 2.
  /// </summary>
  protected bool _SendStationUnitsTowardsRunawayUnit()
  {
    var b = false;
    if(m_StationUnits != null && m_StationUnits.Length > 0 && m_StationUnitsAmount > 0 && m_Engine.GetUnitCount(UnitTag) < m_Engine.MaxUnitsOnBattleField)
    {
      int c = m_Engine.Engine.__ncede217f1ff076138b923f55() % m_StationUnits.Length;
      for(int d = 0; d < m_StationUnits.Length; d++)
      {
        if(m_StationUnits[(c + d) % m_StationUnits.Length].Amount > 0)
        {
          c = (c + d) % m_StationUnits.Length;
          break;
        }
      }
      if(m_StationUnits[c].Amount > 0)
      {
        int e = (int) System.Math.Min((long) m_Engine.GetUnitLimit(unitTag), m_StationUnits[c].Amount);
        m_StationUnits[c].Amount -= e;
        m_StationUnitsAmount -= e;

        // The spawn point lies on this unit's footprint edge facing the target.
        var f = _GetNearestInGridPosition(target, (IArmyUnit) this);
        // The counters were already reduced above, and the method reports success even when no
        // command is sent.
        if(!m_Engine.Engine.__n9f65bad70e9e9c7ca9e04c9e())
        {
          var g = BattleCommandParser.CreateTroopCommand(m_StationUnits[c].Type, m_StationUnits[c].Level, e, UnitTag, (int) f.X, (int) f.Y);
          m_Engine.Engine.SendCommand(MineriaExtensions.ToJson(g), m_Engine.CommandDelay);
        }
        b = true;
      }
    }
    return b;
  }

  /// <summary>
  /// Sorts the caller's list in place, then picks one of the first min(count, 16) entries by an
  /// engine value. Callers pass only non-empty lists, because an empty one would mean a modulo by
  /// zero.
  /// </summary>
  protected IArmyUnit _GetOpponentFromArmyCampNeihgbourhood(System.Collections.Generic.List<IArmyUnit> opponents)
  {
    opponents.Sort(ArmyUnit._CompareTargetValue);
    var targets_count_that_matter = System.Math.Min(opponents.Count, 16);
    var selectedIndex = m_Engine.Engine.__ncede217f1ff076138b923f55() % targets_count_that_matter;
    return opponents[selectedIndex];
  }

  /// <summary>
  /// Attacker camps take every opposing unit returned for radius −1, unfiltered. Other units take
  /// units within Range, keeping only live, non-invincible ones that pass the weapon-range test.
  /// </summary>
  protected bool _SearchOpponent(long a)
  {
    var b = default(System.Collections.Generic.List<IArmyUnit>);
    if(_IsAttackerArmyCamp)
    {
      b = m_Engine.GetUnitsInRadius(ArmyUnit.GetOtherTag(unitTag), ArmyUnitInfo.TargetKind, Position, (Mineria.Data.Fix64) (-1));
    }
    else
    {
      b = new System.Collections.Generic.List<IArmyUnit>();
      var bb = m_Engine.GetUnitsInRadius(ArmyUnit.GetOtherTag(unitTag), ArmyUnitInfo.TargetKind, Position, (Mineria.Data.Fix64) ArmyUnitInfo.Range);
      foreach(var c in bb)
      {
        if(_IsInWeaponRange(c) && c.Health > Mineria.Data.Fix64.Zero && !c.IsInvincible)
        {
          b.Add(c);
        }
      }
    }
    var d = false;
    if(b.Count > 0)
    {
      _HandleAttackMove(_GetOpponentFromArmyCampNeihgbourhood(b), a);
      d = true;
    }
    return d;
  }

  protected bool _IsPriorityTarget(IArmyUnit target)
  {
    return false;
  }

  /// <summary>
  /// Base unit types count as reachable anywhere; other units only while on a movable cell.
  /// </summary>
  protected bool _HasValidTarget(IArmyUnit target)
  {
    return BattleCommandParser.IsBaseUnitType(target) || _IsMovableGridPosition(((IPositioned) target).Position);
  }

  /// <summary>
  /// Positions are truncated and shifted by the view offsets: (3.9, 2.1) with offsets 10 and 5
  /// checks cell (13, 7).
  /// </summary>
  protected bool _IsMovableGridPosition(Mineria.Data.Fix64Point a)
  {
    var b = m_Engine.DefenderGrid.HasCell((int) a.X + m_Engine.ViewOffsetX, (int) a.Y + m_Engine.ViewOffsetY);
    return b;
  }

  /// <summary>
  /// Appends the target. A new nearest distance tightens the minimum and prunes entries farther
  /// than minimum + 1, so with 4.5 and 5.2 listed, adding 4.0 removes 5.2 and keeps 4.5.
  /// </summary>
  protected Mineria.Data.Fix64 _InsertTargetInListAndReturnTargetDistance(System.Collections.Generic.List<IArmyUnit> targets, Mineria.Data.Fix64 min_distance, IArmyUnit target, Mineria.Data.Fix64 distance)
  {
    
    targets.Add(target);

    if(distance < min_distance)
    {
      min_distance = distance;
      
      int i = 0;
      while(i < targets.Count)
      {
        distance = Mineria.Data.Fix64Point.Distance(Position, ((IPositioned) targets[i]).Position);
        if(distance > min_distance + (Mineria.Data.Fix64) 1)
        {
          targets.RemoveAt(i);
          continue;
        }
        i++;
      }
    }
    return min_distance;
  }

  /// <summary>
  /// Collects live, non-invincible, reachable opponents within 1 of the nearest distance. The first
  /// target that passes _IsPriorityTarget clears the list, and after that only such targets are
  /// added. One candidate is then chosen and engaged.
  /// </summary>
  protected bool _MoveInWalkRangeOf(long a, int b)
  {
    var c = m_Engine.GetUnitsInRadius(ArmyUnit.GetOtherTag(unitTag), ArmyUnitInfo.TargetKind, Position, (Mineria.Data.Fix64) b);
    var d = new System.Collections.Generic.List<IArmyUnit>();
    var e = Mineria.Data.Fix64.MaxValue;
    var f = false;
    foreach(var g in c)
    {
      if(g.Health > Mineria.Data.Fix64.Zero && !g.IsInvincible && _HasValidTarget(g))
      {
        var h = Mineria.Data.Fix64Point.Distance(Position, ((IPositioned) g).Position);
        var i = _IsPriorityTarget(g);
        if(i)
        {
          if(f)
          {
            if(h < e + (Mineria.Data.Fix64) 1)
            {
              e = _InsertTargetInListAndReturnTargetDistance(d, e, g, h);
            }
          }
          else
          {
            f = true;
            e = Mineria.Data.Fix64.MaxValue;
            d.Clear();
            e = _InsertTargetInListAndReturnTargetDistance(d, e, g, h);
          }
        }
        else if(!f && h < e + (Mineria.Data.Fix64) 1)
        {
          e = _InsertTargetInListAndReturnTargetDistance(d, e, g, h);
        }
      }
    }

    var j = false;
    if(d.Count > 0)
    {
      var k = _GetOpponentFromArmyCampNeihgbourhood(d);
      _SetEngageOpponent(k, a);
      j = true;
    }
    return j;
  }

  protected bool _TryLookingForOtherTargets(long a)
  {
    var b = false;
    var t_retries_count = 3;
    // The post-decrement gives exactly three attempts at an engine-chosen grid cell.
    while(!b && t_retries_count-- > 0)
    {
      int c = m_Engine.Engine.__ncede217f1ff076138b923f55() % m_Engine.DefenderGrid.Columns;
      int d = m_Engine.Engine.__ncede217f1ff076138b923f55() % m_Engine.DefenderGrid.Rows;
      if(m_Engine.DefenderGrid.HasCell(c, d))
      {
        // The cell is converted back into battle coordinates by subtracting the view offsets, the
        // inverse of _IsMovableGridPosition.
        _SetTarget(c - m_Engine.ViewOffsetX, d - m_Engine.ViewOffsetY, a);
        b = true;
      }
    }
    // If no attempt hit a held cell, a base-type unit is picked by engine value from the
    // dictionary the engine returns for unitTag.
    if(!b)
    {
      System.Collections.Generic.Dictionary<int, IUnitState> enemys = m_Engine.Engine.__nfffb9311406d01a8675659e0(unitTag);
      var all_defenders = new System.Collections.Generic.List<IArmyUnit>();
      foreach(var each in enemys.Values)
      {
        var defender = each as IArmyUnit;
        if(defender != null && BattleCommandParser.IsBaseUnitType(defender))
        {
          all_defenders.Add(defender);
        }
      }
      if(all_defenders.Count > 0)
      {
        var d = m_Engine.Engine.__ncede217f1ff076138b923f55() % all_defenders.Count;
        SetAttackTarget(all_defenders[d], a);
        b = true;
      }
    }
    return b;
  }
  
  /// <summary>
  /// A missing, dead or invincible unit is ignored. A unit in weapon range is attacked at once, and
  /// otherwise a mobile unit walks to engage it.
  /// </summary>
  protected void _AttackUnitById(int unitId, long a)
  {
    var e = m_Engine.Engine.__nfffb9311406d01a8675659e0(unitTag).GetValueOrDefault(unitId) as IArmyUnit;
    if(e != null && e.Health > Mineria.Data.Fix64.Zero && !e.IsInvincible)
    {
      if(_IsInWeaponRange(e))
      {
        _HandleAttackMove(e, a);
      }
      else if(armyUnitInfo.UnitLevel > 0)
      {
        _SetEngageOpponent(e, a);
      }
    }
  }

  protected void _MoveInWalkRange(int x, int y, IArmyUnit opponent, long a)
  {
    _ResetPathRequest();
    
    // Any earlier request is cancelled first, so at most one path is pending. The request starts
    // from the truncated current position, and a false result from the engine check returns the
    // unit to Idle.
    m_PathToTargetRequestHandle = m_Engine.AttackEnemyPositions((int) Position.X, (int) Position.Y, x, y, 1, 1, armyUnitInfo.Mode, (IBattleReporter) this);
    if(!m_Engine.__n0f52892d88b7cd93d526ed12(m_PathToTargetRequestHandle))
    {
      _ReturnToIdle();
    }
  }
  
  protected void ComputePath(long a)
  {
    // Clearing the handle before walking lets the next Apply make decisions again.
    m_PathToTargetRequestHandle = null;
    _Action_Walk(a);
  }

  protected void _ResetPathRequest()
  {
    if(m_PathToTargetRequestHandle != null)
    {
      m_Engine.__n0f52892d88b7cd93d526ed12(m_PathToTargetRequestHandle);
      m_PathToTargetRequestHandle = null;
    }
  }

  /// <summary>
  /// A trap aims at its own position and stamps the current time as its last attack, so its first
  /// shot waits one full AttackInterval.
  /// </summary>
  protected void _HandleAttackMove(IArmyUnit target, long a)
  {
    if(armyUnitInfo.IsTrap)
    {
      m_LastAttackTime = a;
    }
    IPositioned b;
    if(armyUnitInfo.IsTrap)
    {
      b = new FixedPositionObject(Position);
    }
    else
    {
      b = target;
    }
    _SetProperty(StringTable.Get2(1990672805), ref this.target, b);
    _SetProperty(StringTable.Get2(1990706914), ref action, UnitState.Attack);
  }

  /// <summary>
  /// Remembering the opponent, with its position snapshot, lets the Walk branch check it and switch
  /// to attacking once it is in weapon range.
  /// </summary>
  protected void _SetEngageOpponent(IArmyUnit target, long a)
  {
    Opponent = target;
    SetAttackTarget(target, a);
  }

  protected void SetAttackTarget(IArmyUnit target, long a)
  {
    Mineria.Data.Fix64Point p = _GetNearestInGridPosition((IPositioned) this, target);
    _MoveInWalkRange((int) p.X, (int) p.Y, target, a);
  }

  /// <summary>
  /// Walks to a plain cell with no opponent attached.
  /// </summary>
  protected void _SetTarget(int destX, int destY, long a)
  {
    var b = new Mineria.Data.Fix64Point(destX, destY);
    _MoveInWalkRange((int) b.X, (int) b.Y, null, a);
  }

  #endregion
}
