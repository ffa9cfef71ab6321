/// <summary>
/// Internal contract with a single parameterless Refresh call.
/// </summary>
internal interface IRefreshable {
        void Refresh();
}
