/// <summary>
/// Exposes a timestamp as a long.
/// </summary>
public interface ITimestamped {
    long GetTimestamp();
}
