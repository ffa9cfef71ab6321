using UnityEngine;

using Mineria;
using Mineria.Data;

public sealed partial class DialogButtonHandler : DisposableObject
{
    /// <summary>
    /// The mask child's click moves the player toward the closest rectangle; _dialog starts out
    /// null.
    /// </summary>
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
    public void CloseOpenDialog()
    {
        if (_dialog != null)
        {
            // Cleared after closing so a later call or dispose does not close it twice.
            _dialog.CloseDialog(); _dialog = null;
        }
    }
    protected override void _DisposeInternal()
    {
        CloseOpenDialog();
        _mask = null;
    }
}
