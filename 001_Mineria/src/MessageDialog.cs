using Mineria.GUI;
using System;
using UnityEngine;
using Mineria.Data;

/// <span class="code-summary">Displays a message dialog with a single confirm button</span>
public sealed class MessageDialog : UIDialog
{
    /// <span class="code-summary">Listeners invoked when the confirm button is clicked.</span>
    private DisposableEvent clickEvent = new DisposableEvent();

    /// <span class="code-summary">Allocator for UI instances</span>
    public MessageDialog()
    {        
    }

    /// <span class="code-summary">Registers a listener for the confirm button.</span>
    /// <param name="value">Value.</param>
    public void AddClickListener(System.Action value)
    {
        clickEvent.Register(value);
    }

    /// <span class="code-summary">Unregisters a listener for the confirm button.</span>
    /// <param name="value">Value.</param>
    public void RemoveClickListener(System.Action value)
    {
        clickEvent.Unregister(value);
    }

    protected void _InitializeDialog(string title, string description, string buttonTitle, long msgID)
    {        
        // A background tap can close the dialog, but the click listeners run only from the confirm
        // button handler.
        _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
        _fullScreenEffect = FullScreenEffect.Disabled;
        _position = DefaultPosition.Upper;

        // Establish the title and description.
        DialogObject.GetChild<UILabel>(StringTable.Get2(1990719329)).text = title;
        DialogObject.GetChild<UILabel>(StringTable.Get2(1990699686)).text = description;

        // msgID is formatted with a table format string into the label under the confirm button.
        DialogObject.GetChild<UILabel>(new object[]{StringTable.Get2(1990663617), StringTable.Get2(1990711633)}).text = msgID.ToString(StringTable.Get2(1990700658));

        // buttonTitle is a localization key handed to UILocalize, not display text.
        DialogObject.GetChild<UILocalize>(new object[]{StringTable.Get2(1990663617), StringTable.Get2(1990699542)}).key = buttonTitle;

        // Register the button action method. No cancel function.
        DialogObject.GetEventListener(StringTable.Get2(1990663617)).onClick = OnConfirmClicked;
    }

    protected override void _DestroyDialog()
    {
        // Listeners are released before the base teardown runs.
        clickEvent.Dispose();
        base._DestroyDialog();
    }   

    /// <span class="code-summary">Create a dialog with the default button title.</span>
    /// <returns>New instance of the dialog.</returns>
    /// <param name="msgID">ID of the message shown in the dialog</param>
    public static MessageDialog ShowWithValue(string title, string description, long msgID)
    {
        // Passes a table key as the button title. The dialog path argument is the same one
        // ShowWithLocalizedKey uses.
        return CreateDialog<MessageDialog>(DialogRoot.kiu(), StringTable.Get2(1990660056), title, description, StringTable.Get2(1990660067), msgID);
    }

    /// <span class="code-summary">Create a dialog with the given localization key as button title.</span>
    /// <returns>New instance of the dialog.</returns>
    /// <param name="msgID">ID of the message shown in the dialog</param>
    public static MessageDialog ShowWithLocalizedKey(string title, string description, string buttonTitle, long msgID)
    {
        return CreateDialog<MessageDialog>(DialogRoot.kiu(), StringTable.Get2(1990660056), title, description, buttonTitle, msgID);
    }

    /// <span class="code-summary">Handles the confirm button click.</span>
    private void OnConfirmClicked(GameObject btn)
    {
        // Invoke our callbacks.
        clickEvent.Invoke();

        // Close the dialog.
        CloseDialog();
    }
}
