/// <summary>
/// Whose a unit on the battlefield is, seen from the player.
/// </summary>
public enum OwnerKind
{
    None,
    User,
    Enemy,
    Neutral,
}
