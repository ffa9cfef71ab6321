/*
 * Builds one LevelBadge per title inside a dialog. Each badge's sprite is anchored to an equal
 * horizontal slice of the dialog, and first, middle and last segments get their own pressed
 * sprites. A click on a segment, or a call to SelectIndex, goes through _InvokeOnClick. That
 * method resets every button's idle look, makes the chosen one look pressed, stores its level as
 * the selected index and raises the selection event with the badge. Disposal releases the event
 * and then every badge.
 */
using System;

using UnityEngine;

using Mineria.GUI;

/// <summary>
/// Handles buttons similar to a tab on a file system.
/// </summary>
public sealed class SegmentedTabBar : Mineria.Data.DisposableObject
{

#region Fields

GameObject                      _dialog;
System.Collections.Generic.List<LevelBadge>
                                _buttons;
Mineria.Data.DisposableEvent      _onClick = new Mineria.Data.DisposableEvent();
/// <summary>
/// Stays -1 until a segment is selected, since construction selects nothing.
/// </summary>
int                             _index = -1;

#endregion

#region Constructors

public SegmentedTabBar(GameObject dialog, string[] titles)
{
    _dialog = dialog;
    _buttons = new System.Collections.Generic.List<LevelBadge>();

    // Null titles produce an empty bar, but the anchor reset below still runs.
    if (null != titles) {
        for (int i = 0; i < titles.Length; ++i) {
            LevelBadge b = new LevelBadge(_dialog, i);
            b.UIObject.GetChild<UILabel>(StringTable.Get2(1990699542)).text = titles[i];

            // The closure captures the loop-local b, so each handler reports its own badge.
            b.UIObject.GetEventListener().onClick = delegate(GameObject button) {
                _InvokeOnClick(b);
            };
            var sprite = b.UIObject.GetComponent<UISprite>();
            if (null != sprite) {
                sprite.leftAnchor.target = _dialog.transform;
                sprite.rightAnchor.target = _dialog.transform;
                sprite.topAnchor.target = _dialog.transform;
                sprite.bottomAnchor.target = _dialog.transform;
                // With 4 titles, segment 1 spans from 0.25 to 0.5 of the dialog width. The last
                // segment starts at 0.75, ends 8 units short of the right edge and is mirrored
                // horizontally.
                sprite.leftAnchor.Set(1f / titles.Length * i, 1f);
                // The first and middle cases set the same flip and right anchor; they differ only
                // in the pressed sprite chosen further down.
                if (0 == i) {
                    sprite.flip = UIBasicSprite.Flip.Nothing;
                    sprite.rightAnchor.Set(1f / titles.Length * (i + 1), 1f);
                }
                else if (i + 1 < titles.Length) {
                    sprite.flip = UIBasicSprite.Flip.Nothing;
                    sprite.rightAnchor.Set(1f / titles.Length * (i + 1), 1f);
                }
                else {
                    sprite.flip = UIBasicSprite.Flip.Horizontally;
                    sprite.rightAnchor.Set(1f, -8f);
                }
                sprite.topAnchor.Set(1f, -2f);
                sprite.bottomAnchor.Set(0f, 8f);
            }
            var button = b.UIObject.GetComponent<UIButton>();
            if (null != button) {
                // Every button starts with the same idle sprite. The first and last segments share
                // one pressed/disabled sprite, and middle segments use another.
                button.normalSprite = button.hoverSprite = StringTable.Get2(1990718615);
                if (0 == i) {
                    button.pressedSprite = button.disabledSprite = StringTable.Get2(1990715613);
                }
                else if (i + 1 < titles.Length) {
                    button.pressedSprite = button.disabledSprite = StringTable.Get2(1990715618);
                }
                else {
                    button.pressedSprite = button.disabledSprite = StringTable.Get2(1990715613);
                }
            }
            _buttons.Add(b);
        }
    }

    // Runs once, after every segment's anchor targets have been assigned.
    UiRefresh.ResetAnchorsRecursive(dialog);
}
#endregion

#region Events

public void AddSelectionListener(Callback<LevelBadge> callback)
    => _onClick.Register(callback);

public void RemoveSelectionListener(Callback<LevelBadge> callback)
    => _onClick.Unregister(callback);

#endregion

#region Methods

public int GetSelectedIndex() => _index;

/// <summary>
/// Unlike SetSegmentLabel, an out-of-range index is not checked here, so the List indexer throws
/// ArgumentOutOfRangeException.
/// </summary>
public void SelectIndex(int value) => _InvokeOnClick(_buttons[value]);

public void SetSegmentLabel(int index, string text)
{
    // Out-of-range indices are ignored silently.
    if (0 > index || index >= _buttons.Count)
        return;

    _buttons[index].UIObject.GetChild<UILabel>(StringTable.Get2(1990699542)).text = text;
}

#endregion

#region Private Methods

protected override void _DisposeInternal()
{
    _onClick.Dispose();
    for (int i = 0; i < _buttons.Count; ++i) {
        _buttons[i].Dispose();
    }
    _buttons.Clear();
}

/// <summary>
/// Called internally when the tab is pressed. 
/// </summary>
/// <param name="button">The clicked button</param>
void _InvokeOnClick(LevelBadge button)
{
    foreach (var entry in _buttons) {
        UIButton b = entry.UIObject.GetComponent<UIButton>();
        b.normalSprite = b.hoverSprite = StringTable.Get2(1990718615);
    }
    UIButton	x = button.UIObject.GetComponent<UIButton>();
    // Copying the pressed sprite into the idle states keeps the chosen tab looking pressed after
    // release.
    x.normalSprite = x.hoverSprite = x.pressedSprite;
    // The stored index is the badge's GetLevel value, not its position in _buttons.
    _index   = button.GetLevel();
    // Listeners run after the sprites and index are updated, so GetSelectedIndex already returns
    // the new value inside a callback.
    _onClick.Invoke(button);
}
#endregion

} // end of class
