/*
 * Registers scene factories with UnityHost under string names, loads one and pumps frames. After a
 * load or NavigateTo, SceneManager.CurrentScene holds the new scene only after two frames. The
 * tests check that NavigateTo disposes open dialogs and that DialogRoot.NavigateBack runs its
 * history entries and returns to the earlier scene.
 */
using Mineria.GUI;
using SH.Scene;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class SceneTests
{
    [Fact]
    public void NavigateToClearsDialogsAndRegistersTheNewScene()
    {
        UnityHost.RegisterScene("1990684171", () => new GameObject("home").AddComponent<UIRoot>().gameObject.AddComponent<HomeScene>());
        Application.LoadLevel("1990684171");
        UnityHost.Frame();
        UnityHost.Frame();
        BaseScene first = SceneManager.CurrentScene;
        Assert.IsType<HomeScene>(first);

        DialogRoot.SetContainer(first.gameObject);
        ConfirmDialog open = ConfirmDialog.Alert("title", "text");
        SceneManager.NavigateTo("1990684171");
        Assert.True(open.IsDisposed);
        // NavigateTo drops the current scene at once; the new one arrives only on later frames.
        Assert.Null(SceneManager.CurrentScene);

        UnityHost.Frame();
        UnityHost.Frame();
        Assert.IsType<HomeScene>(SceneManager.CurrentScene);
        // Navigating to the same name builds a fresh instance rather than reusing the first scene.
        Assert.NotSame(first, SceneManager.CurrentScene);
    }

    sealed class Restore : IExecutable
    {
        public int runs;
        public void Execute() { runs++; }
    }

    [Fact]
    public void NavigateBackReturnsToTheLastVisitedScene()
    {
        UnityHost.RegisterScene("1990683766", () => new GameObject("main").AddComponent<UIRoot>().gameObject.AddComponent<HomeScene>());
        UnityHost.RegisterScene("1990627799", () => new GameObject("spy").AddComponent<UIRoot>().gameObject.AddComponent<BattleScene>());
        Application.LoadLevel("1990683766");
        UnityHost.Frame();
        UnityHost.Frame();
        Restore restore = new Restore();
        // Records the current scene and an IExecutable in the visit history for NavigateBack to
        // use.
        DialogRoot.VisitHistoryInstantiator(SceneManager.CurrentScene.gameObject);
        DialogRoot.VisitHistoryInstantiator(restore);

        SceneManager.NavigateTo("1990627799");
        UnityHost.Frame();
        UnityHost.Frame();
        DialogRoot.SetContainer(SceneManager.CurrentScene.gameObject);
        Assert.IsType<BattleScene>(SceneManager.CurrentScene);

        DialogRoot.NavigateBack();
        // The executable has already run once, before any frame loads the earlier scene.
        Assert.Equal(1, restore.runs);
        UnityHost.Frame();
        UnityHost.Frame();
        Assert.IsType<HomeScene>(SceneManager.CurrentScene);
    }
}
