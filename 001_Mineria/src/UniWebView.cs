// Stands in for the UniWebView plug-in's web view component (a native browser view laid over the
// game): it keeps what it is given and shows nothing; the log names each page it loads. It sits
// beside the plug-in's other files that came with the game's source, since its insets are their
// UniWebViewEdgeInsets.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public string url;
    public bool autoShowWhenLoadComplete;
    public UniWebViewEdgeInsets insets;
    private bool transparentBackground;

    /// <summary>The page is not shown: its address goes to the log.</summary>
    public void Load()
    {
        Debug.Log("UniWebView " + url);
    }

    public void Load(string url)
    {
        this.url = url;
        Load();
    }

    public void Hide()
    {
    }

    public void SetTransparentBackground(bool transparent)
    {
        transparentBackground = transparent;
    }
}
