using System;
using Mineria;
using Mineria.Utils;

/// <summary>
/// 游戏通用时间.
/// 统一时间 = DateTime.Now + serverDeltaTime
/// </summary>
public sealed class ServerClock
{
    #region (singleton) 服务器时间同步

    /// <summary>
    /// Offset in milliseconds added to DateTime.Now; a positive value means server time is ahead.
    /// </summary>
    static double ServerDeltaTime;

    public static double GetServerDeltaTime()
    {
        return ServerDeltaTime;
    }

    public static void SetServerDeltaTime(double timeSpan)
    {
        if (ServerDeltaTime != timeSpan)
        {
            ServerDeltaTime = timeSpan;
        }
    }

    #endregion

    /// <summary>
    /// 获取游戏时间，以秒为单位.
    /// </summary>
    public static float GameTime()
    {
        return UpdateManager.GameTime;
    }

    public static float jxh() { return GameTime(); }

    /// <summary>
    /// 获取应用内统一的对服务器进行校准后的时间.
    /// </summary>
    public static System.DateTime Now()
    {
        return System.DateTime.Now.AddMilliseconds(ServerDeltaTime);
    }

    // The names other files call Now() by.
    public static System.DateTime GetNow() { return Now(); }
    public static System.DateTime jxi() { return Now(); }
    public static System.DateTime GetTime() { return Now(); }
    public static System.DateTime GetCityTime() { return Now(); }
    public static System.DateTime GetServerTime() { return Now(); }

    /// <summary>
    /// The calibrated time in UTC.
    /// </summary>
    public static System.DateTime GetUtcNow()
    {
        return System.DateTime.UtcNow.AddMilliseconds(ServerDeltaTime);
    }

    /// <summary>
    /// 将时间加上服务器时间差
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static System.DateTime UtcToLocal(System.DateTime dateTime)
    {
        // Only adds the offset; no time-zone conversion happens.
        return dateTime.AddMilliseconds(ServerDeltaTime);
    }

    /// <summary>
    /// 将时间减去服务器时间差
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static System.DateTime LocalToUtc(System.DateTime dateTime)
    {
        // This is the inverse of UtcToLocal as long as the offset is unchanged.
        return dateTime.AddMilliseconds(-ServerDeltaTime);
    }
}
