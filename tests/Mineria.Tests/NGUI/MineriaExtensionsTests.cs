using UnityEngine;
using Xunit;

[Collection("Unity")]
public class MineriaExtensionsTests
{
    static void Pointer(float x, float y, bool down)
    {
        Input.SetMouse(new Vector3(x, y, 0), 0, down);
        UnityHost.Frame();
    }

    [Fact]
    public void PointerPressAndClickReachTheListenersHandlers()
    {
        // A level of its own: what earlier tests left (the start's UI camera among it) goes.
        UnityHost.RegisterScene("pointer", delegate { });
        Application.LoadLevel("pointer");
        UnityHost.Frame();

        // An orthographic UI camera of half height 360 maps the 1280x720 screen one to one.
        GameObject cam = new GameObject("ui camera");
        cam.AddComponent<Camera>().isOrthoGraphic = true;
        cam.GetComponent<Camera>().orthographicSize = 360;
        cam.transform.position = new Vector3(0, 0, -10);
        cam.AddComponent<UICamera>();

        GameObject button = new GameObject("button");
        button.AddComponent<BoxCollider>();
        UIWidget widget = button.AddComponent<UIWidget>();
        widget.autoResizeBoxCollider = true;
        widget.width = 200;
        widget.height = 80;

        GameObject clicked = null;
        bool? pressed = null;
        button.GetEventListener().onClick = go => clicked = go;
        button.GetEventListener().onPress += (go, down) => pressed = down;

        Pointer(690, 380, true);
        Assert.True(pressed);
        Assert.Null(clicked);
        Pointer(690, 380, false);
        Assert.False(pressed);
        Assert.Same(button, clicked);

        // Outside the widget's 200x80 nothing arrives.
        clicked = null;
        Pointer(790, 360, true);
        Pointer(790, 360, false);
        Assert.Null(clicked);

        Object.DestroyImmediate(button);
        Object.DestroyImmediate(cam);
    }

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
