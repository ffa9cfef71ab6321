/*
 * Binds request id 928 to the same GuildJoinRequest and GuildResponse types.
 */
using Mineria.Network;

public sealed class CommandRequest928 : RequestBase<GuildJoinRequest, GuildResponse> {
	public CommandRequest928() : base( 928, StringTable.Get2( 1990687795 ) ) {
	}
}
