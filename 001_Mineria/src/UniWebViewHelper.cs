/*
 * Static screen-size helpers that read Unity's Screen on each access, plus a retired Retina check.
 */
using System;
using UnityEngine;
public class UniWebViewHelper {
    public static int screenHeight {
        get {
            return Screen.height;
        }
    }
    public static int screenWidth {
        get {
            return Screen.width;
        }
    }
    /// <summary>
    /// The true argument makes any call to this fail to compile; the body just returns false.
    /// </summary>
    [Obsolete("RunningOnRetinaIOS() is deprecated in ver1.7.0. Use ScreenHeight() and ScreenWidth() and set inset based on that instead.", true)]
    public static bool RunningOnRetinaIOS() {
        return false;
    }
}
