/*
 * Shows a titled web view in a dialog built from a prefab under DialogRoot. _InitializeDialog
 * sizes and places the frame, sets the title, insets the web view to the frame area and loads the
 * content through UpdateManager.BeginInvoke.
 */
using UnityEngine;
using Mineria.Utils;
using Mineria.GUI;

public sealed class WebDialog2 : UIDialog
{
    public WebDialog2()
    {

    }

    protected void _InitializeDialog(string title,string content)
    {
        this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        Vector2 dialogSize = StorageHelper.GetUiSize();
        UISprite background = this.DialogObject.GetChild<UISprite>("Frame");
        background.height = (int)dialogSize.y;
        // The frame is a third of the UI width at full UI height. Its x is half the UI width plus
        // half the frame, so a UI 1200 wide gives a frame of 400 at x 800.
        background.width  = (int)((dialogSize.x)/3);
        this.DialogObject.transform.localPosition = new Vector3(dialogSize.x/2+background.width/2,0,this.DialogObject.transform.localPosition.z);
        this.DialogObject.GetChild<UILabel>("Frame", "Close", "TextLabel").text = title;
        // Insets turn UI units into screen pixels by scaling with screen size over UI size. With
        // UI height 640 and screen height 1280, top is 1280 * 128 / 640 = 256.
        int top = (int)(UniWebViewHelper.screenHeight * (128 / dialogSize.y));
        int bottom = (int)(UniWebViewHelper.screenHeight * (32 / dialogSize.y));
        int right = (int)(UniWebViewHelper.screenWidth * (40 / dialogSize.x));
        // The left inset covers twice the frame width plus 80 UI units, scaled the same way.
        int left = (int)(UniWebViewHelper.screenWidth * ((background.width*2+80) / dialogSize.x));
        UniWebView webView = this.DialogObject.GetComponentInChildren<UniWebView>();
        webView.autoShowWhenLoadComplete = true;
        webView.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
        webView.SetTransparentBackground(true);
        UpdateManager.BeginInvoke(() => webView.Load(content));
    }

    public static WebDialog2 Show(string title,string content)
    {
        return UIDialog.CreateDialog<WebDialog2>(DialogRoot.kiu(), "Prefabs/Dialogs/WebDialog", title, content);
    }
}
