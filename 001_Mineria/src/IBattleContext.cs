/*
 * Battle-wide state and queries: the IUnitCollection engine, attacker and defender grids, command
 * delay, view offsets and unit caps, with lookups of units in a radius, deploy spots and per-type
 * records.
 */
using System.Collections.Generic;
using Mineria.Data;

public interface IBattleContext {
    // Properties
    IUnitCollection Engine { get; }
    int CommandDelay { get; }
    IGridSize AttackerGrid { get; }
    IGridSize DefenderGrid { get; }
    int ViewOffsetX { get; }
    int ViewOffsetY { get; }
    float AttackerPowerToHonorRatio { get; }
    int MaxUnitsOnBattleField { get; }
    IResourceState ArmyLoad { get; }

    // Methods
    bool FindTiles(int resourceType, int weight);
    List<IArmyUnit> GetUnitsInRadius(int div_x, int div_y, Fix64Point center, Fix64 grid_radius);
    int GetUnitLimit(int unitType);
    int GetUnitCount(int team);
    bool CanDeployAt(int x, int y);
    /// <summary>
    /// Runs a path request that AttackEnemyPositions made; false when no path leads there.
    /// </summary>
    bool __n0f52892d88b7cd93d526ed12(object request);
    DataRecord __n0f52892d88b7cd93d526ed12(string ammoName);
    RecordRange GetUnitRecord(int unitType, int level, int team);
    GridCell GetUnitCell(int unitType, int level, int team);
    /// <summary>
    /// The object it returns goes to __n0f52892d88b7cd93d526ed12(object); the listener gets Report
    /// calls with a sender, a time and a Fix64Point list.
    /// </summary>
    object AttackEnemyPositions(int centerX, int centerY, int columns, int rows, int defx, int defy, int aDist, IBattleReporter listener);
}
