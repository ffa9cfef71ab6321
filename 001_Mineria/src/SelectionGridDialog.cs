/*
 * Lays out one button per item string in a grid inside a scroll view, sized to fit the UI minus
 * fixed margins. Clicking a button records that item's index and closes the dialog.
 * GetSelectedIndex returns that index, or -1 when the dialog closed without a pick. ShowDialog
 * hands the title, items and sizes to CreateDialog.
 */
using UnityEngine;
using Mineria.GUI;
using System;

public sealed class SelectionGridDialog : UIDialog
{

    int _dialogResult;

    protected void _InitializeDialog(string title, string[] items, Vector2 itemSize, Vector3 itemLocalScale)
    {
        _backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        // Reset so that a dismissal without a click reports -1.
        _dialogResult = -1;

        Vector2 maxSize = StorageHelper.GetUiSize();
        maxSize.x -= 32f;
        maxSize.y -= 232f;

        // The grid starts near square and narrows if needed. For 10 items, sqrt gives 3 columns.
        // With 200-wide items and 500 of usable width, 600 > 500, so columns drop to 2 and rows
        // become ceil(10 / 2) = 5.
        int col = (int)Math.Sqrt(items.Length);
        if (col * itemSize.x > maxSize.x)
            col = (int)(maxSize.x / itemSize.x);
        int row = (int)Math.Ceiling(items.Length / (float)col);
        // Content height is capped at the usable height, so rows beyond it are reached by
        // scrolling.
        Vector2 contentLength = new Vector2(col * itemSize.x,
                row * itemSize.y < maxSize.y ? row * itemSize.y : maxSize.y);

        UISprite background = DialogObject.GetChild<UISprite>(StringTable.Get2(1990709959));
        background.width = (int)contentLength.x + 32;
        // The background adds 32 to both content dimensions and another 100 to the height.
        background.height = (int)contentLength.y + 32 + 100;
        background.GetChild<UILabel>(StringTable.Get2(1990699542)).text = title;

        UIScrollView scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get2(1990712750));

        for (int i = 0; i < items.Length; ++i)
        {
            int r = i / col,
                c = i % col;
            GameObject backgroundButton = ReferenceUtil.AddChildComponent(
                    StringTable.Get2(1990660087), scrollView.gameObject);
            // Cells are centred on the content. Because y grows with r, row 0 sits at the bottom.
            backgroundButton.transform.localPosition = new Vector3(contentLength.x / -2f + itemSize.x / 2f + itemSize.x * c,
                    contentLength.y / -2f + itemSize.y / 2f + itemSize.y * r, 0f);
            // Allow the scroll view to be scrolled even if dragging over this button
            backgroundButton.GetComponent<UIDragScrollView>().scrollView = scrollView;
            backgroundButton.GetEventListener().onClick = delegate(GameObject go) {
                // r * col + c equals i, the item's position in items.
                _dialogResult = r * col + c;
                CloseDialog();
            };
            UISprite backgroundSprite = backgroundButton.GetComponent<UISprite>();
            backgroundSprite.width    = (int)itemSize.x;
            backgroundSprite.height   = (int)itemSize.y;
            // Each item string goes through the same AddChildComponent call as the button, with
            // the button as parent, and the result is scaled by itemLocalScale.
            GameObject clone = ReferenceUtil.AddChildComponent(items[i], backgroundButton);
            clone.transform.localScale = itemLocalScale;
        }
    }

    public static SelectionGridDialog ShowDialog(string title, string[] items, Vector2 itemSize, Vector3 itemLocalScale)
        => UIDialog.CreateDialog<SelectionGridDialog>(DialogRoot.GetCanvas(), StringTable.Get2(1990660009), title, items, itemSize, itemLocalScale);

    public int GetSelectedIndex() => _dialogResult;
}
