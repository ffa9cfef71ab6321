using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

/// <span class="code-summary">User Behavioral Analytics</span>
public sealed class Telemetry
{
    private AnalyticsTracker tracker;
    private static Telemetry instance;

    /// <summary>
    /// Needs Player.Current and its MainCity to be set. The segments are rebuilt on every call.
    /// </summary>
    private void Report()
    {
        // Setup the library if not done so already.
        if (tracker == null)
        {
            // Tracker setup runs once per instance, and later reports reuse the same tracker.
            tracker = AnalyticsTracker.fea();
            Dictionary<string, string> settings = new Dictionary<string, string>();
            settings.Add(StringTable.Get2(1990695878), StringTable.Get2(1990697797));
            settings.Add(StringTable.Get2(1990695866), StringTable.Get2(1990693923));
            tracker.fea(StringTable.Get2(1990697813), StringTable.Get2(1990697740), StringTable.Get2(1990697750), settings);

            tracker.fea(true);
        }

        // Bucket the player's value into a segment.
        List<string> segments = new List<string>();
        // The idg buckets are above 490, 100 to 490, 1 to 99, and 0 or below.
        if (Player.Current.idg > 490)
        {
            segments.Add(StringTable.Get2(1990697693));
        }
        else if (Player.Current.idg > 99)
        {
            segments.Add(StringTable.Get2(1990697706));
        }
        else if (Player.Current.idg > 0)
        {
            segments.Add(StringTable.Get2(1990697721));
        }
        else
        {
            segments.Add(StringTable.Get2(1990697719));
        }

        // Bucket the number of days elapsed into a segment.
        TimeSpan elapsed = ServerClock.jxi() - Player.Current.ide;
        // Days truncates, so 3 days 23 hours counts as 3, and a negative span falls into the last
        // bucket. The buckets are 31 and over, 15 to 30, 8 to 14, 4 to 7, and under 4.
        if (elapsed.Days >= 31)
        {
            segments.Add(StringTable.Get2(1990697602));
        }
        else if (elapsed.Days >= 15)
        {
            segments.Add(StringTable.Get2(1990697617));
        }
        else if (elapsed.Days >= 8)
        {
            segments.Add(StringTable.Get2(1990697634));
        }
        else if (elapsed.Days >= 4)
        {
            segments.Add(StringTable.Get2(1990697650));
        }
        else
        {
            segments.Add(StringTable.Get2(1990697537));
        }

        // Setup data to send and send it via the library.
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add(StringTable.Get2(1990694795), segments.ToArray());
        eventData.Add(StringTable.Get2(1990697552), LocalizationLanguage.CurrentLanguage);
        eventData.Add(StringTable.Get2(1990697583), Player.Current.MainCity.CityHall.Level);
        eventData.Add(StringTable.Get2(1990697584), Player.Current.Level);
        tracker.fea(Player.Current.icd);
        tracker.fea(Player.Current.Name, Player.Current.ico);
        tracker.fee(eventData);
    }

    /// <summary>
    /// Creates the single shared instance on first use.
    /// </summary>
    private static void ReportSession()
    {
        // Check if we've been setup yet.
        if (instance == null)
        {
            instance = new Telemetry();
        }
        instance.Report();
    }

    /// <span class="code-summary">Returns the value reported by the tracker, or zero if it has not been set up</span>
    /// <returns>The value reported by the tracker</returns>
    public static int GetPendingCount()
    {
        int sessionThreshold = 0;
        if (instance != null)
        {
            // Returns 0 until the first report has created the instance.
            sessionThreshold = instance.tracker.fea(false);
        }
        return sessionThreshold;
    }

    /// <span class="code-summary">Reports the session when the current player's time value is later than the server time.</span>
    public static void SendIfDue()
    {
        if (Player.Current != null && Player.Current.idh > ServerClock.jxi())
        {
            ReportSession();
        }
    }

    /// <span class="code-summary">Flushes the tracker if it has been set up</span>
    public static void Flush()
    {
        if (instance != null)
        {
            // Does nothing before the first report.
            instance.tracker.fea(true);
        }
    }

    /// <span class="code-summary">Reports the session and logs an event for an opened dialog.</span>
    public static void TrackDialogOpened(IHostingDialog host)
    {
        // ReportSession creates the instance, so instance.tracker is set before it is used below.
        ReportSession();
        Dictionary<string, object> feedbackData = new Dictionary<string, object>();
        feedbackData.Add(StringTable.Get2(1990695163), StringTable.Get2(1990695116));
        instance.tracker.fec(feedbackData);
    }
}
