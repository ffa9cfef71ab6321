/// <summary>
/// Action states of an army unit, read through IArmyUnit.Action.
/// </summary>
public enum UnitState {
    Idle,
    Walk,
    Attack,
    Spying
}
