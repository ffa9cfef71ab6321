using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

public sealed class PlayerInfoDialog : UIDialog
{

#region Fields

/// <summary>
/// A single static delegate is created once and shared by every instance of this dialog.
/// </summary>
static UIEventListener.VoidDelegate _BUTTON_CONFIRM_CLICK;

DisposableEvent _CONFIRM_EVENT = new DisposableEvent();

#endregion

#region Methods

/// <summary>
/// Registers a callback to be invoked when
/// the user confirms the dialog.
/// </summary>
/// <param name="callback">Callback to invoke</param>
public void AddCloseListener(System.Action callback)
    => _CONFIRM_EVENT.Register(callback);

/// <summary>
/// Un-registers an existing callback previously registered.
/// </summary>
/// <param name="callback">Callback to un-register</param>
public void RemoveCloseListener(System.Action callback)
    => _CONFIRM_EVENT.Unregister(callback);

/// <summary>
/// Returns the current confirm state.
/// </summary>
public bool IsDetailsVisible()
    => DialogObject.GetChild(StringTable.Get2(1990679403)).activeSelf;

/// <summary>
/// Sets the current confirm state.
/// </summary>
/// <param name="value">New confirm state</param>
public void SetDetailsVisible(bool value)
{
    GameObject confirm = DialogObject.GetChild(StringTable.Get2(1990679403)),
               cancel  = DialogObject.GetChild(StringTable.Get2(1990679423));
    // The confirm button's y and z are reused for the cancel button, so both stay on one line.
    Vector3 pos = confirm.transform.localPosition;
    confirm.SetActive(value);
    // When details show, confirm sits at -170 and cancel at 170. Otherwise confirm is hidden and
    // cancel is centred.
    if (value) {
        // L/R
        pos.x = -170f;
        confirm.transform.localPosition = pos;
        pos.x = 170f;
        cancel.transform.localPosition = pos;
    }
    else {
        // Center
        pos.x = 0f;
        cancel.transform.localPosition = pos;
    }
}

protected override bool _OnBackButtonPressed() => (false);

public static PlayerInfoDialog Create(int inMessageId)
    => UIDialog.CreateDialog<PlayerInfoDialog>(DialogRoot.GetCanvas(), StringTable.Get2(1990679316), inMessageId);

#endregion

#region Private Methods

/// <summary>
/// Message initializer for this dialog to be
/// called on instantiation right after its creation.
/// </summary>
private void _InitializeDialog(int inMessageId)
{
    _backgroundMode = UIDialog.BackgroundMode.Touchable;
    // Light-dismiss dialogs and any persistent notification dialog are closed before this one is
    // filled in.
    UIDialog.ClearLightDismissDialogs();

    UIDialog.CloseDialogOfType(typeof(SH.GUI.IPersistentNotificationDialog));

    var p = DialogObject;
    p.GetChild<UIPrefabLoader>(StringTable.Get2(1990713186)).Prefab = Player.Current.PortraitPrefab;
    p.GetChild<UILabel>(StringTable.Get2(1990718810)).text = Player.Current.Name;
    var noticeLabel = p.GetChild<UILabel>(StringTable.Get2(1990679299), StringTable.Get2(1990719329));
    noticeLabel.text = ItemDisplayInfo.GetNoticeText(inMessageId);
    noticeLabel.color = ItemDisplayInfo.GetNoticeColor(inMessageId);
    UIEventListener managesTrophiesControl = p.GetEventListener(StringTable.Get2(1990679423));
    // The handler is created lazily on first use and then reused.
    if (_BUTTON_CONFIRM_CLICK == null) _BUTTON_CONFIRM_CLICK = Confirm;
    // This is the child SetDetailsVisible treats as cancel. It runs the static handler, while the
    // other button raises the registered listeners.
    managesTrophiesControl.onClick = _BUTTON_CONFIRM_CLICK;
    p.GetEventListener(StringTable.Get2(1990679403)).onClick = OnConfirm;
}

protected override void _DestroyDialog()
{
    // Listeners are dropped before the base teardown, so none can run on a destroyed dialog.
    _CONFIRM_EVENT.Dispose();

    base._DestroyDialog();
}

#endregion

#region Event Handlers

/// <summary>
/// Dismiss/Cancels the dialog.
/// </summary>
private static void Confirm(GameObject button)
{
    // While a battle is running in the battle scene, an error message is shown and nothing is
    // dismissed.
    if (SceneManager.CurrentScene is SH.Scene.BattleScene &&
            SceneReadyHandler.IsInBattle)
        SceneReadyHandler.ShowErrorMessage();
    else // Fall back on the default.
        DialogRoot.Dismiss();
}

/// <summary>
/// Called when the Confirm button is clicked.
/// </summary>
/// <param name="button">The button.</param>
private void OnConfirm(GameObject button) => _CONFIRM_EVENT.Invoke();

#endregion

}
