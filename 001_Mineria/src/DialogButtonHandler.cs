/*
 * Turns clicks on a dialog's mask child into a player action menu placed over the mask's screen
 * rectangle. It keeps a handle to the last opened menu, so that menu is closed before a new one
 * opens and again on dispose.
 */
using UnityEngine;

using Mineria;
using Mineria.Data;

public sealed partial class DialogButtonHandler : DisposableObject
{
    private GameObject _mask;
    private DialogHandle _dialog;

    public DialogButtonHandler(Player player, GameObject dialog)
    {
        _mask = dialog.GetChild(StringTable.Get2(1990712622));
        _dialog = null;
        UIEventListener eventListener = _mask.GetEventListener();
        eventListener.onClick = (go) => {
            _gotoClosestRtangle(player);
        };
    }
    /// <summary>
    /// Opens the player's menu against the mask's screen rectangle, closing the one open before.
    /// </summary>
    private void _gotoClosestRtangle(Player player)
    {
        CloseOpenDialog();
        UIWidget mask = _mask.GetComponent<UIWidget>();
        // The screen point is divided by the UI scale to get UI units; e.g. a 100x80 mask centered
        // at (400, 300) with scale 1 gives the rect (350, 260, 100, 80).
        Vector3 anchor = UICamera.current.camera.WorldToScreenPoint(_mask.transform.position) / StorageHelper.GetUiScale();
        Rect rect = new Rect(anchor.x - mask.width / 2, anchor.y - mask.height / 2, mask.width, mask.height);
        _dialog = new DialogHandle(rect);
        PlayerActionDialog.Show(rect, player, null);
    }

    public void CloseOpenDialog()
    {
        if (_dialog != null)
        {
            // Cleared after closing so repeat calls do nothing.
            _dialog.CloseDialog(); _dialog = null;
        }
    }
    protected override void _DisposeInternal()
    {
        CloseOpenDialog();
        _mask = null;
    }
}
