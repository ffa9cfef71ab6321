/// <summary>
/// Only passes code 128 and a string-table name to the base.
/// </summary>
public sealed class GuildListRequest2 : RequestBase<PlayerRequest, AccountResponse>
{
    public GuildListRequest2()
        : base(128, StringTable.Get2(1990681507))
    {
    }
}
