/// <summary>
/// Internal handler that reports readiness, hands out its state object and can be reset.
/// </summary>
internal interface IStateHandler {
    bool IsReady();
    object GetState();
    void Reset();
}
