using System.Collections.Generic;

// Stands in for the help-desk / user analytics SDK behind Telemetry. Nothing leaves this host:
// the install settings, the user and the events are kept in memory, and since no help desk
// answers, there are never unread replies.
public class AnalyticsTracker
{
    static AnalyticsTracker s_Instance;

    Dictionary<string, string> m_Settings;
    string m_UserId;
    string m_UserName;
    string m_UserEmail;
    readonly List<Dictionary<string, object>> m_Events = new List<Dictionary<string, object>>();

    // The shared SDK instance.
    public static AnalyticsTracker fea()
    {
        if (s_Instance == null)
        {
            s_Instance = new AnalyticsTracker();
        }
        return s_Instance;
    }

    // Install: API key, domain, app id and settings.
    public void fea(string apiKey, string domain, string appId, Dictionary<string, string> settings)
    {
        m_Settings = new Dictionary<string, string>(settings);
    }

    // Unread reply count; true asks for a refresh first. Always 0 here.
    public int fea(bool refresh)
    {
        return 0;
    }

    public void fea(string userId)
    {
        m_UserId = userId;
    }

    public void fea(string userName, string userEmail)
    {
        m_UserName = userName;
        m_UserEmail = userEmail;
    }

    // User metadata for the next conversation.
    public void fee(Dictionary<string, object> data)
    {
        m_Events.Add(new Dictionary<string, object>(data));
    }

    // Opens the help conversation; there is no screen for it here, the log says it opened.
    public void fec(Dictionary<string, object> data)
    {
        m_Events.Add(new Dictionary<string, object>(data));
        UnityEngine.Debug.Log("help desk: conversation opened (" + m_Events.Count + " events kept)");
    }
}
