namespace Mineria.Globalization
{
    /// <summary>
    /// Event kinds of the server's game-state push. 0 is an ordinary cell message.
    /// </summary>
    public static class DBC
    {
        public enum FBEventType
        {
            FBET_GUILD_UPGRADED = 1,
            FBET_GUILD_DOWNGRADED,
            FBET_KINGDOM_CHANGED,
            FBET_TEAM_INVITATION,
            FBET_TEAM_CANCEL,
            FBET_TEAM_ACCEPT,
            FBET_TEAM_LEVEL_DOWN,
            FBET_TEAM_LEVEL_UP,
            FBET_BALANCE_INCOME_CHANGED,
            FBET_BUILD_UP,
            FBET_RESEARCH_UP,
            FBET_TEAM_BALANCE_BAN
        }
    }
}
