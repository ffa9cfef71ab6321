/// <summary>
/// Request wrapper that hands code 931 and the AckItemListRefresh prefab to its base.
/// </summary>
public sealed class ItemRecordTable : RequestBase<GuildJoinRequest, GuildResponse>
{
    public ItemRecordTable() : base(931, Prefabs.AckItemListRefresh)
    {
    }
}
