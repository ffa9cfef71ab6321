/// <summary>
/// The frame rate the game asks for (Application.targetFrameRate): high while a battle plays or
/// the screen is touched, low otherwise. While FPSLocked, the switches leave the rate as it is.
/// </summary>
public static class FPSController
{
    public static int UI_FPS_HIGH = 60;

    public static int UI_FPS_LOW = 30;

    public static bool FPSLocked;

    public static void SwitchToHighFPS()
    {
        if (!FPSLocked)
            UnityEngine.Application.targetFrameRate = UI_FPS_HIGH;
    }

    public static void SwitchToLowFPS()
    {
        if (!FPSLocked)
            UnityEngine.Application.targetFrameRate = UI_FPS_LOW;
    }
}
