/*
 * Contract for an army unit on the battle map: it raises property-change events, has a Fix64Point
 * Position, and notifies registered ArmyMoveHandler listeners.
 */
using System;
using System.ComponentModel;
using Mineria.Data;

public interface IArmyUnit : System.ComponentModel.INotifyPropertyChanged, IPositioned {
    /// <summary>
    /// Each listener gets this unit and an IMarch; RemoveListener takes the same handler back out.
    /// </summary>
    void RegisterListener(ArmyMoveHandler handler);
    void RemoveListener(ArmyMoveHandler handler);

    // Properties
    int UnitType { get; }
    int UnitLevel { get; }
    int UnitAmount { get; }
    int AliveUnitAmount { get; }
    OwnerKind OwnerType { get; }
    ArmyRenderData ArmyViewInfo { get; }
    UnitStats ArmyUnitInfo { get; }
    bool IsInvincible { get; }
    bool IsUpgrading { get; }
    bool HasStationedUnits { get; }
    bool IsSelected { get; set; }
    Fix64 Health { get; }
    long Capacity { get; }

    float Honor { get; }

    bool ShowArmyCampOnIdle { get; }
    bool ShowLoadingCircle { get; }

    LootRecord BuildingData { get; }
    IArmyUnit Opponent { get; }
    /// <summary>
    /// Holds one of the four UnitState values: Idle, Walk, Attack or Spying.
    /// </summary>
    UnitState Action { get; }
    IPositioned Target { get; }
    float ArrivalTime { get; }


    // Methods
    void UpdateMovement();
    void OnHealthChanged(Fix64 damage, int damageType);
}
