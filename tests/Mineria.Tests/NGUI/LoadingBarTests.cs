using SH.GUI.Control;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class LoadingBarTests
{
    [Fact]
    public void ClipRevealsProgressThenEasesTowardTarget()
    {
        GameObject go = new GameObject("bar");
        UIWidget widget = go.AddComponent<UIWidget>();
        widget.width = 100;
        UIPanel clip = new GameObject("clip").AddComponent<UIPanel>();
        clip.transform.parent = go.transform;
        LoadingBar bar = go.AddComponent<LoadingBar>();
        bar.Speed = 0.5f;

        // The clip is centred on the left edge, so a quarter of a 100 wide bar shows 50.
        bar.Progress = 0.25f;
        Assert.Equal(50f, clip.baseClipRegion.z);

        // At 0.5 a second the bar is about halfway after half a second and stops at the target.
        bar.Target = 0.75f;
        UnityHost.Run(0.5f);
        Assert.InRange(clip.baseClipRegion.z, 90f, 110f);
        UnityHost.Run(1f);
        Assert.Equal(150f, clip.baseClipRegion.z);
        Object.DestroyImmediate(go);
    }
}
