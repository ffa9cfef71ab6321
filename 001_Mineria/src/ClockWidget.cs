/*
 * Wraps a host object holding two labels found by child name, toggles its visibility and, on each
 * RefreshTime call, writes the local day of month and the hour and minute through a localized
 * format string.
 */
using System;
using UnityEngine;
using Mineria.Data;

public sealed class ClockWidget : DisposableObject
{
    private GameObject host;
    private UILabel day;
    private UILabel time;

    public ClockWidget(GameObject obj)
    {
        host = obj;
        day = MineriaExtensions.GetChild<UILabel>(obj, "sTimeDay");
        time = MineriaExtensions.GetChild<UILabel>(obj, "sTime");
    }

    public bool IsVisible()
    {
        return host.activeSelf;
    }

    public void SetVisible(bool value)
    {
        host.SetActive(value);
    }

    public void RefreshTime()
    {
        DateTime now = DateTime.Now;
        day.text = now.Day.ToString();
        // The format string receives the hour as {0} and the minute as {1}, both as plain
        // integers.
        time.text = string.Format(Localization.Get("DayMonth"), now.Hour, now.Minute);
    }
    
    protected override void _DisposeInternal()
    {
        host = null;
        day = null;
        time = null;
    }
}
