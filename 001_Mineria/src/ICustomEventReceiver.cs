/// <summary>
/// Contract for receivers of string-named events, with subscription checks and register and
/// unregister calls.
/// </summary>
public interface ICustomEventReceiver {
    void CheckForIllegalCustomEvents();

    void ReceiveEvent(string Event);

    bool SubscribesToEvent(string Event);

    void RegisterReceiver();

    void UnregisterReceiver();
}
