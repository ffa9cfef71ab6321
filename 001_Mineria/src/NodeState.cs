/// <summary>
/// A path search node: not reached yet, waiting in the open list, done, or not walkable.
/// </summary>
public enum NodeState
{
    None,
    Open,
    Close,
    Obstacle
}
