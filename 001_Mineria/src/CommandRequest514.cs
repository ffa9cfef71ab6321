/*
 * Binds request id 514 to a TrainTroopsRequest payload and MarchResult response.
 */
using Mineria.Network;

public sealed class CommandRequest514 : RequestBase<TrainTroopsRequest, MarchResult> {
	public CommandRequest514() : base( 514, StringTable.Get2( 1990683159 ) ) {
	}
}
