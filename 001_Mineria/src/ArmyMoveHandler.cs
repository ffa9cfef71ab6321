/// <summary>
/// Listener signature for army units; it gets the unit and its IMarch.
/// </summary>
public delegate void ArmyMoveHandler(IArmyUnit unit, IMarch march);
