/// <summary>
/// Internal source that hands out an IStateHandler.
/// </summary>
internal interface IStateSource {
    IStateHandler GetHandler();
}
