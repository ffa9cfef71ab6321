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
        Assert.Null(SceneManager.CurrentScene);

        UnityHost.Frame();
        UnityHost.Frame();
        Assert.IsType<HomeScene>(SceneManager.CurrentScene);
        Assert.NotSame(first, SceneManager.CurrentScene);
    }
}
