/// <summary>
/// Settable Speed plus ThrottleDelay, which takes a time, an amount and a limit.
/// </summary>
public interface ICounter {
    int Speed {
        get;
        set;
    }
    void ThrottleDelay(long time, int amount, int limit);
}
