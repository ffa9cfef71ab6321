using Mineria.Network;
using SH.Scene;

/// <summary>
/// Code -1: the connection was lost or could not be made. The notice's button goes back to the
/// splash scene, which signs in again.
/// </summary>
public sealed class xz : RequestBase<BaseRequest, BaseResponse>
{
    private static bool showing;

    public xz() : base(-1, "disconnected")
    {
        SetShowErrors(false);
        SetMainThreadHandler((response, channel) => fbw());
    }

    public static void fbw()
    {
        if (showing)
            return;
        showing = true;
        ConfirmDialog dialog = ConfirmDialog.fzp(Localization.Get(StringTable.Get2(1990667836)), Localization.Get(StringTable.Get2(1990676928)), Localization.Get("JX62M"));
        dialog.fzp(delegate (int button)
        {
            showing = false;
            SplashScene.NavigateToSplash();
        });
    }
}
