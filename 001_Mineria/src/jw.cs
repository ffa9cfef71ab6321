using System;

public static class jw
{
    /// <summary>
    /// The first bootstrap server: MINERIA_SERVER, by default this machine.
    /// </summary>
    public static string cnr()
    {
        string value = Environment.GetEnvironmentVariable("MINERIA_SERVER");
        return string.IsNullOrEmpty(value) ? "ws://127.0.0.1:7700/" : value;
    }

    /// <summary>
    /// The fallback bootstrap server: MINERIA_SERVER2, by default the first one.
    /// </summary>
    public static string cns()
    {
        string value = Environment.GetEnvironmentVariable("MINERIA_SERVER2");
        return string.IsNullOrEmpty(value) ? cnr() : value;
    }
}
