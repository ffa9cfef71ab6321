/// <summary>
/// There are two overloads. A Message-typed argument binds to the specific overload at compile
/// time, and any other type goes to the object one.
/// </summary>
public interface IMessageHandler {
    void HandleMessage(object message);

    void HandleMessage(Message message);
}
