using System;
using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// The battle the client replays: both sides' troop cells and building records, the battlefield
/// grids and the attacker's load, with the engine that steps the units.
/// </summary>
public sealed class BattleContext : DisposableObject, IBattleContext, IUnitInfoProvider
{
    public BattleContext(int columns, int rows, int maxUnits, ResourceStock load, BattleSettings settings, ICellProvider attackerCells, BuildingDatabase attackerBuildings, ICellProvider defenderCells, BuildingDatabase defenderBuildings, int unitLimit, int commandDelay, float honorRatio)
    {
        m_Settings = settings;
        m_Cells = new ICellProvider[] { attackerCells, defenderCells };
        m_Buildings = new BuildingDatabase[] { attackerBuildings, defenderBuildings };
        m_AttackerGrid = new BitGrid(columns, rows);
        m_DefenderGrid = new BitGrid(columns, rows);
        m_MaxUnits = maxUnits;
        m_Load = load;
        m_UnitLimit = unitLimit;
        m_CommandDelay = commandDelay > 0 ? commandDelay : settings.CommandDelay;
        m_HonorRatio = honorRatio;
        m_Engine = new BattleEngine(this, settings.StepLength);
    }

    public IUnitCollection Engine { get { return m_Engine; } }
    public int CommandDelay { get { return m_CommandDelay; } }
    public IGridSize AttackerGrid { get { return m_AttackerGrid; } }
    public IGridSize DefenderGrid { get { return m_DefenderGrid; } }
    // Unit coordinates are centred on zero; the grids start at their corner.
    public int ViewOffsetX { get { return m_DefenderGrid.Columns / 2; } }
    public int ViewOffsetY { get { return m_DefenderGrid.Rows / 2; } }
    public float AttackerPowerToHonorRatio { get { return m_HonorRatio; } }
    public int MaxUnitsOnBattleField { get { return m_MaxUnits; } }
    public IResourceState ArmyLoad { get { return m_Load; } }

    public bool FindTiles(int resourceType, int weight)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The team's army units within the radius of the centre (all of them for a negative radius).
    /// Target kind 1 takes buildings only, 2 troops only, any other kind both.
    /// </summary>
    public List<IArmyUnit> GetUnitsInRadius(int team, int targetKind, Fix64Point center, Fix64 radius)
    {
        List<IArmyUnit> result = new List<IArmyUnit>();
        foreach (IUnitState each in m_Engine.GetUnits(team).Values)
        {
            IArmyUnit unit = each as IArmyUnit;
            if (unit == null || (targetKind == 1 && !BattleCommandParser.IsBaseUnitType(unit)) || (targetKind == 2 && BattleCommandParser.IsBaseUnitType(unit)))
                continue;
            if (radius < Fix64.Zero || Fix64Point.Distance(center, unit.Position) <= radius)
                result.Add(unit);
        }
        return result;
    }

    public int GetUnitLimit(int team)
    {
        return m_UnitLimit;
    }

    /// <summary>
    /// The team's troops on the field; buildings don't count.
    /// </summary>
    public int GetUnitCount(int team)
    {
        int count = 0;
        foreach (IUnitState each in m_Engine.GetUnits(team).Values)
        {
            if (each is IArmyUnit && !BattleCommandParser.IsBaseUnitType((IArmyUnit)each))
                count++;
        }
        return count;
    }

    public bool CanDeployAt(int x, int y)
    {
        return m_AttackerGrid.IsWalkable(x + ViewOffsetX, y + ViewOffsetY);
    }

    public RecordRange GetUnitRecord(int unitType, int level, int team)
    {
        return (_Side(m_Buildings, team) ?? BuildingDatabase.Current).GetRecord(unitType, level);
    }

    public GridCell GetUnitCell(int unitType, int level, int team)
    {
        return _Side(m_Cells, team).GetCell(unitType, level);
    }

    public DataRecord GetUnitInfo(int id)
    {
        return m_Settings.FindAmmo(null, id);
    }

    public DataRecord __n0f52892d88b7cd93d526ed12(string ammoName)
    {
        return m_Settings.FindAmmo(ammoName, 0);
    }

    /// <summary>
    /// A request to walk from (x, y) to (toX, toY); the path is found when the engine runs it.
    /// </summary>
    public object AttackEnemyPositions(int x, int y, int toX, int toY, int width, int height, int mode, IBattleReporter listener)
    {
        return new PathRequest { Listener = listener, Target = new Fix64Point(toX, toY) };
    }

    /// <summary>
    /// Units walk straight to an open cell of the defender grid. The listener always hears back, an
    /// empty path when the cell is blocked, so no request stays pending.
    /// </summary>
    public bool __n0f52892d88b7cd93d526ed12(object request)
    {
        PathRequest path = (PathRequest)request;
        bool found = m_DefenderGrid.IsWalkable((int)path.Target.X + ViewOffsetX, (int)path.Target.Y + ViewOffsetY);
        List<Fix64Point> points = new List<Fix64Point>();
        if (found)
            points.Add(path.Target);
        path.Listener.Report(this, m_Engine.GetCurrentTime(), points);
        return found;
    }

    protected override void _DisposeInternal()
    {
        m_Engine.Dispose();
    }

    // Team 1 attacks with the first side; any other team is the defender's.
    private static T _Side<T>(T[] sides, int team)
    {
        return sides[team == 1 ? 0 : 1];
    }

    private sealed class PathRequest
    {
        public IBattleReporter Listener;
        public Fix64Point Target;
    }

    private BattleSettings m_Settings;
    private ICellProvider[] m_Cells;
    private BuildingDatabase[] m_Buildings;
    private BitGrid m_AttackerGrid;
    private BitGrid m_DefenderGrid;
    private int m_MaxUnits;
    private ResourceStock m_Load;
    private int m_UnitLimit;
    private int m_CommandDelay;
    private float m_HonorRatio;
    private BattleEngine m_Engine;
}
