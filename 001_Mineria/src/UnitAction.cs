/// <summary>
/// Three actions, numbered 0 to 2: Use, Equip and Destroy.
/// </summary>
public enum UnitAction {
    Use = 0,
    Equip = 1,
    Destroy = 2
}
