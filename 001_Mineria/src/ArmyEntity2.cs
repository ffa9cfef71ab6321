/// <summary>
/// Abstract grid unit that walks a path one waypoint at a time. The constructor takes stats and
/// view data from the city cell at (id, 0) and starts the unit Idle at zero health. FindPath fills
/// pathPoints in local coordinates, and AdvanceAlongPath pops the next waypoint, sets Walk, the
/// target and the arrival time. UpdateMovement, when polled, calls AdvanceAlongPath again once the
/// game clock reaches that arrival time, until the path runs out and SetIdle takes over. Most
/// IArmyUnit members return fixed values.
/// </summary>
public abstract class ArmyEntity2 : Mineria.Data.ObservableEntity, System.ComponentModel.INotifyPropertyChanged, IArmyUnit, IPositioned {
    protected int unitId;
    protected ArmyRenderData viewInfo;
    protected UnitStats unitInfo;
    protected PlayerCity map;
    /// <summary>
    /// Set at construction and again each time SetIdle runs.
    /// </summary>
    protected System.DateTime idleSince;
    protected bool isSelected;
    protected Mineria.Data.Fix64 health;
    protected UnitState currentAction;
    protected IPositioned targetEntity;
    /// <summary>
    /// Game time (ServerClock.GameTime) at which the current waypoint is reached; UpdateMovement
    /// compares against it.
    /// </summary>
    protected float arrivalSeconds;
    /// <summary>
    /// In this class it changes only when AdvanceAlongPath snaps it to the reached target.
    /// </summary>
    protected Mineria.Data.Fix64Point currentPosition;
    /// <summary>
    /// Remaining waypoints in local coordinates, consumed from the front.
    /// </summary>
    protected System.Collections.Generic.List<Mineria.Data.Fix64Point> pathPoints;
    /// <summary>
    /// When positive it replaces unitInfo.UnitLevel as the speed divisor in UpdateArrivalTime.
    /// </summary>
    protected int speedOverride;
    public abstract bool CanMove();
    /// <summary>
    /// Disposed in _DisposeInternal before the base disposal runs.
    /// </summary>
    protected Mineria.Data.DisposableEvent eventHandlers = new Mineria.Data.DisposableEvent();
    public ArmyEntity2(PlayerCity city, int id) {
        GridCell cell = city.GetCell(id, 0);
        unitId = id;
        viewInfo = cell.ViewInfo;
        unitInfo = cell.Stats;
        map = city;
        isSelected = false;
        currentAction = UnitState.Idle;
        health = Mineria.Data.Fix64.Zero;
        targetEntity = null;
        arrivalSeconds = 0f;
        idleSince = System.DateTime.Now;
    }
    public void RegisterListener(ArmyMoveHandler handler) {
        eventHandlers.Register(handler);
    }
    public void RemoveListener(ArmyMoveHandler handler) {
        eventHandlers.Unregister(handler);
    }
    public int UnitType {
        get {
            // The raw cell id is converted, so UnitType can differ from unitId.
            return BattleCommandParser.ToExtendedUnitType(unitId);
        }
    }
    /// <summary>
    /// This and most properties below return constants rather than state.
    /// </summary>
    public int UnitLevel {
        get {
            return 1;
        }
    }
    public int UnitAmount {
        get {
            return 0;
        }
    }
    public int AliveUnitAmount {
        get {
            return 0;
        }
    }
    public OwnerKind OwnerType {
        get {
            return OwnerKind.Neutral;
        }
    }
    public ArmyRenderData ArmyViewInfo {
        get {
            return viewInfo;
        }
    }
    public UnitStats ArmyUnitInfo {
        get {
            return unitInfo;
        }
    }
    public bool IsInvincible {
        get {
            return false;
        }
    }
    public bool IsUpgrading {
        get {
            return false;
        }
    }
    public bool HasStationedUnits {
        get {
            return false;
        }
    }
    public IArmyUnit Opponent {
        get {
            return null;
        }
    }
    public bool IsSelected {
        get {
            return isSelected;
        }
        set {
        }
    }
    public Mineria.Data.Fix64 Health {
        get {
            return health;
        }
    }
    public long Capacity {
        get {
            return 0L;
        }
    }
    public float Honor {
        get {
            return 0f;
        }
    }
    public bool ShowArmyCampOnIdle {
        get {
            return false;
        }
    }
    public bool ShowLoadingCircle {
        get {
            return false;
        }
    }
    public LootRecord BuildingData {
        get {
            return null;
        }
    }
    public UnitState Action {
        get {
            return currentAction;
        }
    }
    public IPositioned Target {
        get {
            return targetEntity;
        }
    }
    public float ArrivalTime {
        get {
            return arrivalSeconds;
        }
    }
    public void OnHealthChanged(Mineria.Data.Fix64 value, int source) {
    }
    /// <summary>
    /// Meant to be polled; does nothing unless walking and the arrival time has passed.
    /// </summary>
    public void UpdateMovement() {
        if (Action == UnitState.Walk && ArrivalTime <= ServerClock.GameTime()) {
            AdvanceAlongPath();
        }
    }
    public Mineria.Data.Fix64Point Position {
        get {
            return currentPosition;
        }
    }
    /// <summary>
    /// Returns true and replaces pathPoints only when the pathfinder yields a non-empty path;
    /// otherwise pathPoints is left as it was.
    /// </summary>
    protected bool FindPath(Mineria.Data.Point destination, IGridSize grid) {
        Mineria.Data.Point start;
        System.Collections.Generic.List<Mineria.Data.Point> path;
        int i;
        Mineria.Data.Point current;
        bool found = false;
        // A new pathfinder is built and given the grid layout on every call.
        IBattleGrid pathfinder = new PagedDataLoader<PathRequest>();
        pathfinder.ApplyInformationLayout(grid);
        current = new Mineria.Data.Point();
        // Fixed-point coordinates are truncated to whole cells.
        current.X = (int)currentPosition.X;
        current.Y = (int)currentPosition.Y;
        start = current;
        // Clamps the start into [-ViewOffsetX+6, ViewOffsetX-6]; with offset 50 and X 60 the start
        // becomes 44.
        start.X = System.Math.Max((long)(map.ViewOffsetX * -1 + 6), System.Math.Min((long)(map.ViewOffsetX - 6), start.X));
        start.Y = System.Math.Max((long)(map.ViewOffsetY * -1 + 6), System.Math.Min((long)(map.ViewOffsetY - 6), start.Y));
        // Adding the view offset moves local cells into pathfinder coordinates; a clamped start of
        // -44 with offset 50 becomes 6.
        path = pathfinder.CalculateClosestSingleUnitDivisions((int)start.X + map.ViewOffsetX, (int)start.Y + map.ViewOffsetY, (int)destination.X + map.ViewOffsetX, (int)destination.Y + map.ViewOffsetY, 1, 1);
        if ((object)path != null && path.Count > 0) {
            pathPoints = new System.Collections.Generic.List<Mineria.Data.Fix64Point>();
            for (i = 0; i < path.Count; i++) {
                // Subtracting the offset maps each step back to local coordinates.
                pathPoints.Add(new Mineria.Data.Fix64Point(path[i].X - map.ViewOffsetX, path[i].Y - map.ViewOffsetY));
            }
            Mineria.Data.Fix64Point first = pathPoints[0];
            // The first step is dropped when it equals the current position, compared against the
            // unclamped position, so the unit does not walk to where it stands.
            if (first.X == currentPosition.X) {
                if (pathPoints[0].Y == currentPosition.Y) {
                    pathPoints.RemoveAt(0);
                }
            }
            found = true;
        }
        return found;
    }
    protected void AdvanceAlongPath() {
        // Snaps to the waypoint just reached before choosing the next one.
        if (Target != null && Action == UnitState.Walk) {
            currentPosition = Target.Position;
        }
        if ((object)pathPoints != null && pathPoints.Count > 0) {
            Mineria.Data.Fix64Point next = pathPoints[0];
            pathPoints.RemoveAt(0);
            // The property changes are batched, and UpdateArrivalTime must follow the target
            // change because it measures the distance to Target.Position.
            BeginUpdate();
            this._SetProperty<UnitState>(StringTable.Get2(1990706914), ref currentAction, UnitState.Walk);
            this._SetProperty<IPositioned>(StringTable.Get2(1990672805), ref targetEntity, new FixedPositionObject(next));
            UpdateArrivalTime();
            EndUpdate();
        } else {
            // An empty or null path ends the walk.
            SetIdle();
        }
    }
    /// <summary>
    /// A null building or a failed path search leaves the unit as it is.
    /// </summary>
    protected void TryRepath(Building building) {
        if (building != null && FindPath(building.FindSpawnPoint(), map.Grid)) {
            AdvanceAlongPath();
        }
    }
    /// <summary>
    /// Arrival = now + distance / speed; a distance of 10 at speed 2 gives now + 5. It is skipped
    /// when UnitLevel is not positive or there is no target.
    /// </summary>
    protected void UpdateArrivalTime() {
        if (unitInfo.UnitLevel > 0 && Target != null) {
            int speed = speedOverride <= 0 ? unitInfo.UnitLevel : speedOverride;
            this._SetProperty<float>(StringTable.Get2(1990673362), ref arrivalSeconds, ServerClock.GameTime() + (float)Mineria.Data.Fix64Point.Distance(Position, Target.Position) / speed);
        }
    }
    protected void SetIdle() {
        this._SetProperty<UnitState>(StringTable.Get2(1990706914), ref currentAction, UnitState.Idle);
        // Recorded so the idle start time is known.
        idleSince = System.DateTime.Now;
    }
    protected override void _DisposeInternal() {
        eventHandlers.Dispose();
        base._DisposeInternal();
    }
}
