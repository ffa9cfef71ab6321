/// <summary>
/// What Message needs of a request or push handler: the command code, endpoint and body to send,
/// the response type to decode, and the call that hands the decoded response on.
/// </summary>
public interface IMessageHandler {
    int RequestId { get; }

    string Endpoint { get; }

    object Request { get; }

    object Response { get; set; }

    System.Type RequestType { get; }

    System.Type ResponseType { get; }

    bool IsSynchronous { get; }

    void HandleResponse(Message message);
}
