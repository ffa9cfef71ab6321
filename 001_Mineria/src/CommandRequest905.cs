/*
 * Binds request id 905 to a GuildJoinRequest payload and GuildResponse reply.
 */
using Mineria.Network;

public sealed class CommandRequest905 : RequestBase<GuildJoinRequest, GuildResponse> {
	public CommandRequest905() : base( 905, StringTable.Get2( 1990688627 ) ) {
	}
}
