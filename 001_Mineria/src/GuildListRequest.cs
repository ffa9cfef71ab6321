/*
 * Binds PlayerRequest payloads and AccountResponse replies to id 113 and a table string.
 */
using Mineria.Network;
using Mineria.Utils;

public sealed class GuildListRequest : RequestBase<PlayerRequest, AccountResponse> {
    #region methods: constructors
    public GuildListRequest()
        :base(113, StringTable.Get2(1990681438))
    {
    }
    
    #endregion    
}
