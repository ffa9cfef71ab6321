/*
 * Two web view orientations: portrait and landscape.
 */
using UnityEngine;

public enum UniWebViewOrientation {
    Portrait,
    LandScape
}
