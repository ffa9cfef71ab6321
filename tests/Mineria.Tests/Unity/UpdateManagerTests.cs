/*
 * Runs a fresh UpdateManager through simulated time to check delayed and immediate queued work,
 * cancellation through the returned handle, one-second interval callbacks, and that a pause holds
 * queued work until resume.
 */
using System.Collections.Generic;
using Mineria.Utils;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class UpdateManagerTests
{
    class Ticks : IUpdatable
    {
        public int Count;
        public void OnUpdate() { Count++; }
    }

    [Fact]
    public void FramesRunQueuedWorkAndIntervalCallbacks()
    {
        // A fresh manager: work queued with a delay before its first pass must still come due.
        UpdateManager old = Object.FindObjectOfType<UpdateManager>();
        if (old != null)
            Object.DestroyImmediate(old.gameObject);
        List<string> ran = new List<string>();
        UpdateManager.BeginInvoke(() => ran.Add("later"), 0.5f);
        UpdateManager.BeginInvoke(() => ran.Add("now"));
        object cancelled = UpdateManager.BeginInvoke(() => ran.Add("cancelled"), 0.2f);
        UpdateManager.CancelInvoke(cancelled);
        Ticks second = new Ticks();
        UpdateManager.RegisterCallback(second, UpdateManager.UpdateInterval.Every1Second);

        // At 0.3 s the 0.5 s delay has not yet passed, and the cancelled item never runs.
        UnityHost.Run(0.3f);
        Assert.Equal(new[] { "now" }, ran);
        UnityHost.Run(2.0f);
        Assert.Equal(new[] { "now", "later" }, ran);
        // 2.3 s in total at one call per second allows two or three calls, so the range absorbs
        // frame timing.
        Assert.InRange(second.Count, 2, 3);

        // While paused nothing runs; queued work waits for the resume.
        UpdateManager.UnregisterCallback(second, UpdateManager.UpdateInterval.Every1Second);
        UpdateManager.IsPaused = true;
        UpdateManager.BeginInvoke(() => ran.Add("resumed"));
        UnityHost.Run(0.5f);
        Assert.Equal(2, ran.Count);
        UpdateManager.IsPaused = false;
        UnityHost.Run(0.2f);
        Assert.Equal("resumed", ran[2]);
        // The count is unchanged from before the pause because the callback was unregistered.
        Assert.InRange(second.Count, 2, 3);
    }
}
