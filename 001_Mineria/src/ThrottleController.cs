/*
 * Blocks the calling thread to make up the gap between a target wait and the actual wait,
 * shortened by a speed divisor that defaults to one.
 */
#pragma warning disable 1591

public sealed class ThrottleController : ICounter
{
    private int speed = 1;

    public int Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
        }
    }

    public void ThrottleDelay(long timestamp, int secsToWait, int actualSecsToWait)
    {
        // Example: 10 and 4 at speed 2 sleeps 3 milliseconds, the unit Thread.Sleep uses; speed 0
        // throws DivideByZeroException.
        if (secsToWait > actualSecsToWait)
            System.Threading.Thread.Sleep((secsToWait - actualSecsToWait) / speed);
    }
}
#pragma warning restore 1591
