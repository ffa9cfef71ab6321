using Mineria.Network;

/// <summary>
/// Text for a server error: the localized entry named after its ServerErrorCode, or the server's
/// own message when there is no such entry.
/// </summary>
public static class ErrorLocalizer
{
    public static string Describe(ErrorMessage error)
    {
        string key = ((ServerErrorCode)error.Id).ToString();
        if (Localization.Exists(key) || string.IsNullOrEmpty(error.Message))
        {
            return Localization.Get(key);
        }
        return error.Message;
    }

    public static string Describe(ServerErrorCode code)
    {
        return Localization.Get(code.ToString());
    }
}
