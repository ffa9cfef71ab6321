using System;
using UnityEngine;

/// <summary>
/// Remembers in PlayerPrefs when the application was last quit or sent to the background.
/// </summary>
public sealed class ApplicationEvent : MonoBehaviour
{
    public static DateTime GetLastQuitTime()
    {
        ReferenceUtil.GetOrCreateSingleton<ApplicationEvent>();
        long ticks;
        long.TryParse(PlayerPrefs.GetString("LastQuitTime"), out ticks);
        return new DateTime(ticks);
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
            Save();
    }

    private void OnApplicationQuit()
    {
        Save();
    }

    private static void Save()
    {
        PlayerPrefs.SetString("LastQuitTime", DateTime.Now.Ticks.ToString());
    }
}
