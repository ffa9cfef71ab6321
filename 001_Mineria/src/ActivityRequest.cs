/// <summary>
/// Pairs a guild join request payload with a guild response type, passing fixed base arguments.
/// </summary>
public sealed class ActivityRequest : RequestBase<GuildJoinRequest, GuildResponse>
{
	public ActivityRequest() : base(918, StringTable.Get2(1990688379)) {}
}
