/*
 * Checks that UiRefresh.AnchorToParent makes a widget take its parent widget's size and centre at
 * once, and that it keeps following the parent on later frames.
 */
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class UiRefreshTests
{
    [Fact]
    public void AnchoredWidgetFillsItsParentAndFollowsIt()
    {
        UIWidget frame = new GameObject("frame").AddComponent<UIWidget>();
        frame.width = 400;
        frame.height = 300;
        frame.transform.localPosition = new Vector3(50, 20, 0);
        UIWidget fill = new GameObject("fill").AddComponent<UIWidget>();
        fill.transform.parent = frame.transform;
        fill.transform.localPosition = new Vector3(-70, 10, 0);

        UiRefresh.AnchorToParent(fill.gameObject);
        // The fill's own offset of (-70, 10) is discarded: it ends at the parent's centre, local
        // (0, 0, 0), sized 400 by 300.
        Assert.Equal(new Vector2(400, 300), new Vector2(fill.width, fill.height));
        Assert.Equal(Vector3.zero, fill.transform.localPosition);

        // Anchors update every frame, so a wider frame widens the fill.
        frame.width = 600;
        UnityHost.Frame();
        Assert.Equal(600, fill.width);
        Object.DestroyImmediate(frame.gameObject);
    }
}
