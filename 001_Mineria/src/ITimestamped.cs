/// <summary>
/// Exposes the room a housing has left, as a long.
/// </summary>
public interface ITimestamped {
    long GetFreeRoom();
}
