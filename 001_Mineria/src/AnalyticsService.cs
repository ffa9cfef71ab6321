using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Cloud.Analytics;

using Mineria.Data;

// Main service wrapping the UnityAnalytics services (staticly).

/// <summary>
/// Service that wraps UnityAnalytics.
/// </summary>
public sealed class AnalyticsService : DisposableObject
{
    private float _SessionStart;

    /// <summary>
    /// Initializes the <see cref="AnalyticsService"/> class.
    /// </summary>
    public AnalyticsService()
    {
        #if !UNITY_EDITOR
        UnityAnalytics.StartSDK(StringTable.Get2(1990702099));
        #endif
    }

    static private object _Lony = new object();
    static private AnalyticsService _Instance = null;

    /// <summary>
    /// Useful for things that are technically <see cref="MonoBehaviour"/>, but they need to have a parent-child heirarchy
    /// and request services way before or of frame this is alive.  Loaded via code instead, and shouldn't be destroyed.
    /// </summary>
    /// <returns>Singleton</returns>
    static public AnalyticsService GetInstance()
    {
        if (_Instance == null)
        {
            lock (_Lony)
            {
                // Check again.
                if (_Instance == null)
                {
                    _Instance = new AnalyticsService();
                }
            }
        }

        return _Instance;
    }

    #region IDisposable

    /// <summary>
    /// <see cref="IDisposable"/> pattern.
    /// </summary>
    protected override void _DisposeInternal()
    {
    }

    #endregion

    /*
     * Wrapper.
     */

    private void _SendCustomEvent(string eventName, IDictionary<string, object> eventData)
    {
        if (GameConfig.Current != null && GameConfig.Current.dfm != 0)
        {
            UnityAnalytics.CustomEvent(eventName, eventData);
        }
    }

    /// <summary>
    /// At the start of the game.
    /// </summary>
    /// <param name="isNewUser">if set to <c>true</c> [is new user].</param>
    /// <param name="type">0 if email, 1 if facebook</param>
    public void TrackToggle(bool isNewUser, int type)
    {
        string _CE = "AuthenticationStatus";

        // States.

        Dictionary<string, object> _eD = new Dictionary<string, object>();
        _eD.Add("isNewUser", isNewUser);
        _eD.Add("LoginType", type);

        _SendCustomEvent(_CE, _eD);
    }

    /// <summary>
    /// Transaction.
    /// </summary>
    /// <param name="transactionId">The transaction identifier.</param>
    /// <param name="price">The price.</param>
    /// <param name="currencyCode">The currency code.</param>
    /// <param name="itemType">Type of the item.</param>
    /// <param name="itemId">The item identifier.</param>
    public void TrackTransaction(string transactionId, decimal price, string currencyCode, string itemType, string itemId)
    {
        UnityAnalytics.Transaction(transactionId, price, currencyCode, itemType, itemId);
    }

    /// <summary>
    /// Gameplay state.
    /// </summary>
    /// <param name="modeName">Name of the mode.</param>
    /// <param name="score">The score.</param>
    /// <param name="sessionLength">Length of the session.</param>
    /// <param name="survived">if set to <c>true</c> [survived].</param>
    public void TrackPurchase(string modeName, string contentName, decimal score, long sessionLength, TimeSpan gameLength, bool survived)
    {
        string _CE = "GameplayTelemetry";

        // States.

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("mode", modeName);
        _EF.Add("content", contentName);
        _EF.Add("score", score);
        _EF.Add("levelId", "Level" + sessionLength);
        _EF.Add("player_lifespan", FormatLifespan(gameLength));
        _EF.Add("player_survived", survived);

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// Time played since the session start mark.
    /// </summary>
    public void TrackSessionDuration()
    {
        string _CE = "TimeStarts";

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("timeStart", Time.realtimeSinceStartup - _SessionStart);

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// Marks the beginning of the session.
    /// </summary>
    public void MarkSessionStart()
    {
        _SessionStart = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// End of all play.
    /// </summary>
    public void TrackSessionEnd()
    {
        string _CE = "TimeEnds";

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("timeStart", Time.realtimeSinceStartup - _SessionStart);

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// How long a user has been playing.
    /// </summary>
    /// <param name="cycle">The cycle.</param>
    /// <param name="lifespan">The lifespan.</param>
    public void TrackCountDuration(long cycle, TimeSpan lifespan)
    {
        string _CE = "sg";

        // States.
        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("play_cycle", "Play Sesssion " + cycle);
        _EF.Add("player_lifespan", FormatLifespan(lifespan));

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// User views.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="viewName">Name of the view.</param>
    public void TrackIdentifiedEvent(int index, string viewName)
    {
        string _CE = "ViewOpened";

        // States.

        Dictionary<string, object> _eD = new Dictionary<string, object>();
        _eD.Add("viewNumber", "View" + index);
        _eD.Add("viewName", viewName);

        _SendCustomEvent(_CE, _eD);
    }

    /// <summary>
    /// User views.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="viewName">Name of the view.</param>
    public void TrackStageResult(int index, string viewName)
    {
        string _CE = "ViewClosed";

        // States.

        Dictionary<string, object> _eD = new Dictionary<string, object>();
        _eD.Add("viewNumber", "View" + index);
        _eD.Add("viewName", viewName);

        _SendCustomEvent(_CE, _eD);
    }

    /// <summary>
    /// Sends a single count.
    /// </summary>
    /// <param name="count">The count.</param>
    public void TrackCount(long count)
    {
        string _CE = StringTable.Get2(1990702806);

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("LoginType", count);

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// Sends a lifespan range.
    /// </summary>
    /// <param name="lifespan">The lifespan.</param>
    public void TrackDuration(TimeSpan lifespan)
    {
        string _CE = StringTable.Get2(1990702819);

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("player_lifespan", FormatLifespan(lifespan));

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// Sends an elapsed lifespan range.
    /// </summary>
    /// <param name="lifespan">The lifespan.</param>
    public void TrackElapsed(TimeSpan lifespan)
    {
        string _CE = StringTable.Get2(1990702836);

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("player_lifespan", FormatLifespan(lifespan));

        _SendCustomEvent(_CE, _EF);
    }

    private string FormatLifespan(TimeSpan lifespan)
    {
        string timespan;

        int days = lifespan.Days;

        if (days < 7)
        {
            timespan = days + "days";
        }
        else if (days < 14)
        {
            timespan = "1 week";
        }
        else if (days <=30)
        {
            timespan = "2 weeks";
        }
        else
        {
            timespan = "1 month and up";
        }
        return timespan;
    }

    /// <summary>
    /// Deprecated.
    /// </summary>
    /// <param name="StartTimer"></param>
    /// <param name="EndTimer"></param>
    /// <param name="ElapsedTimer"></param>
    public void TrackVector(double StartTimer, double EndTimer, double ElapsedTimer)
    {
        string _CE = "SessionTimer";

        // States.

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("StartTimer", StartTimer);
        _EF.Add("EndTimer", EndTimer);
        _EF.Add("ElapsedTimer", ElapsedTimer);

        _SendCustomEvent(_CE, _EF);
    }

    /// <summary>
    /// User balance.
    /// </summary>
    /// <param name="gemCount"></param>
    public void TrackValue(int gemCount)
    {
        string _CE = "GemBalanceDisplay";

        // States.

        Dictionary<string, object> _EF = new Dictionary<string, object>();
        _EF.Add("hasGems", "hasGems:" + gemCount);

        _SendCustomEvent(_CE, _EF);
    }
}
