/*
 * Shows a scrollable list with one labelled row per item, disables the button of the current
 * choice, and exposes the chosen index through SelectedIndex. ShowOptions creates the dialog with
 * a width of at least 300 and the given title, items, row height and current index, and
 * _InitializeDialog sizes the frame, places the rows and scrolls so the current row can be seen.
 */
using System;

using UnityEngine;

using Mineria.GUI;

public sealed partial class OptionSelectDialog : UIDialog {
    private int _curr;
    
    public OptionSelectDialog() : base() {
    }

    public int SelectedIndex() {
        return _curr;
    }

    #region methods: initializer
    protected void _InitializeDialog(string title, string[] items, int width, int height, int curr) {
        _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _position = DefaultPosition.Upper;

        _curr = curr;
            
        UISprite container = DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
        container.width = width + 10;
        // Room for all rows plus 128 for the title, capped at screen height minus 80: three rows
        // of 128 give 512, and twenty rows on a 720-high screen give 640.
        container.height = (int)Math.Min(StorageHelper.GetUiSize().y - 80, height * items.Length + 128);
        container.GetChild<UILabel>(new object[] { StringTable.Get2(1990699542) }).text = title;

        int containerHeight = container.height - 128;

        UIScrollView scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get2(1990712750));
        for (int i = 0; i < items.Length; i++) {
            OptionButtonScope scope = new OptionButtonScope();
            scope.owner = this;
            GameObject item = ReferenceUtil.AddChildComponent(StringTable.Get2(1990670053), scrollView.gameObject);
            // Rows go downward from the top of the row area: with area 384 and height 128, row 0
            // sits at 128, row 1 at 0 and row 2 at -128, using integer division.
            item.transform.localPosition = new Vector3(-2f, (containerHeight / 2 - height / 2 - height * i), 0);
            item.GetChild<UILabel>(StringTable.Get2(1990699542)).text = items[i];
            if(i == _curr) {
                item.GetComponent<UIButton>().isEnabled = false;
            }
            UIWidget widget = item.GetComponent<UIWidget>();
            if(widget != null) {
                widget.width = width;
                widget.height = height;
            }
            scope.index = i;
            item.GetEventListener().onClick = scope.OnClick;
        }
        // Scrolls only when the current row starts below the visible area, moving it so the row's
        // bottom meets the area's bottom: current 5, height 128 and area 512 move by 768 - 512 =
        // 256.
        if(height * _curr > containerHeight) {
            scrollView.MoveRelative(new Vector3(0, height * (_curr + 1) - containerHeight, 0));
        }
    }
    #endregion
    
    public static OptionSelectDialog ShowOptions(string title, string[] items, int width, int height, int curr) {
        // Widths under 300 are raised to 300.
        return UIDialog.CreateDialog<OptionSelectDialog>(DialogRoot.GetRoot(), StringTable.Get2(1990669672), 
            title, items, Math.Max(300, width), height, curr);
    }

    private sealed partial class OptionButtonScope {
        internal int index;
        internal OptionSelectDialog owner;
    }
}
