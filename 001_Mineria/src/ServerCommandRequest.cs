/*
 * Request with ServerRequestInput input and ItemListResponse output, built from fixed constructor
 * arguments.
 */
using SH.Model;

public sealed class ServerCommandRequest : RequestBase<ServerRequestInput, ItemListResponse>
{
	public ServerCommandRequest()
		: base(1103, StringTable.Get2(1990682700))
	{
	}
}
