/*
 * Shows a title and a scrollable notice in a side panel that is one third of the UI width and its
 * full height. The panel is placed just beyond the right edge of the screen, and tapping the
 * background dismisses it. CreateMessage opens the dialog under the modal root, and DialogLayout
 * collects the screen size and panel for a layout pass that runs later.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

public sealed partial class MessageDialog2 : UIDialog {
	
	public MessageDialog2() {}
	
	protected void _InitializeDialog(string title, string notice) {
		var layout = new DialogLayout();
		layout.dialog = this;
		_backgroundMode = BackgroundMode.LightDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;

		var size = StorageHelper.GetUiSize();
		layout.screenSize = size;
		var widget = DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
		layout.sidePanel = widget;
		widget.height = (int)size.y;
		widget.width = (int)(size.x / 3f);
		// With a 1920 width the panel is 640 wide and x = 960 + 320 = 1280, which puts the panel's
		// left edge on the screen's right edge. The existing z is kept.
		DialogObject.transform.localPosition = new Vector3(size.x/2 + widget.width/2, 0, DialogObject.transform.localPosition.z);

		DialogObject.GetChild<UILabel>(StringTable.Get2(1990709959), StringTable.Get2(1990660931), StringTable.Get2(1990699542)).text = title;
		
		var notice_scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get2(1990712750));
		var notice_label = notice_scrollView.GetChild<UILabel>(StringTable.Get2(1990699686)); 
		notice_label.width = widget.width - 112;
		// The label is 112 units narrower than the panel, and an x of -width/2 centres it
		// horizontally.
		notice_label.transform.localPosition = new Vector3(notice_label.width / -2, (size.y - 148)/2 - 54, 0);
		notice_label.text = notice;

		
		// Deferred through UpdateManager so the layout is applied after this setup has finished.
		UpdateManager.BeginInvoke(layout.ApplyLayout);
	}
	
	
	public static MessageDialog2 CreateMessage(string title, string notice) {
		return UIDialog.CreateDialog<MessageDialog2>(DialogRoot.Modal(), StringTable.Get2(1990669531), title, notice);
	}

	private sealed partial class DialogLayout {
		internal Vector2 screenSize;
		internal UISprite sidePanel;
		internal MessageDialog2 dialog;
	}
}
