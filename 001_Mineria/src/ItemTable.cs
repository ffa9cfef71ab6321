/// <summary>
/// Request binding PlayerRequest to AccountResponse, built on RequestBase with 119.
/// </summary>
public sealed class ItemTable : RequestBase<PlayerRequest, AccountResponse>
{
	public ItemTable() : base(119, StringTable.Get2(1990680779))
	{
	}
}
