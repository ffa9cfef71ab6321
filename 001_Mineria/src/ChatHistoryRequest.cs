/*
 * Chat history request payload, serialized under the short keys "A" and "B".
 */
using fastJSON;
using Mineria.Network;

public sealed class ChatHistoryRequest: BaseRequest {
	[SerializedName( "A" )]
	public string Channel;

	[SerializedName( "B" )]
	public bool IncludeHistory;
}
