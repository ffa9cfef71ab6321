/*
 * Checks that FadeOut lowers a widget's alpha over frames: roughly half gone after 0.1 seconds and
 * exactly zero after 0.3.
 */
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class MineriaExtensionsTests
{
    [Fact]
    public void FadeOutReachesTransparentOverItsDuration()
    {
        UIWidget widget = new GameObject("faded").AddComponent<UIWidget>();
        widget.gameObject.FadeOut();
        UnityHost.Run(0.1f);
        Assert.InRange(widget.color.a, 0.3f, 0.7f);
        UnityHost.Run(0.2f);
        Assert.Equal(0f, widget.color.a);
        Object.DestroyImmediate(widget.gameObject);
    }
}
