/*
 * A blocking text entry dialog with a title, an input field and a length counter. Confirm and
 * close hand the dialog to the registered listeners. Cancel closes it at once when the text is
 * unchanged and asks first otherwise. The initial text is kept to detect changes.
 */
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class TextInputDialog : UIDialog
{
    private UIInput input;
    private GameObject container;
    private UILabel title;
    private UILabel word;
    /// <summary>
    /// The initial text, compared with the current entry when cancelling.
    /// </summary>
    private string value;

    public void AddListener(Callback<TextInputDialog> callback)
    {
        // Listeners are invoked only from the confirm and close button handlers, with this dialog as argument.
        // Read the entry through Text().
        onModified.Register(callback);
    }

    public void RemoveListener(Callback<TextInputDialog> callback)
    {
        onModified.Unregister(callback);
    }

    public string Text()
    {
        return input.value;
    }

    /// <summary>
    /// Field initializers run before any constructor body, so AddListener works right after
    /// creation.
    /// </summary>
    private DisposableEvent onModified = new DisposableEvent();

    public TextInputDialog():base()
    {
    }

    protected void _InitializeDialog(string title1, string value1)
    {
        _backgroundMode = BackgroundMode.Blocked;
        _fullScreenEffect = FullScreenEffect.Disabled;

        UiLayout.dlc(DialogObject);

        title = MineriaExtensions.GetChild<UILabel>(DialogObject, "sMain", "sLableTitle");
        word = MineriaExtensions.GetChild<UILabel>(DialogObject, "sFighter", "sNumber");
        container = MineriaExtensions.GetChild(DialogObject, "sBackground");
        input = MineriaExtensions.GetChild<UIInput>(container, "sLabel");

        title.text = title1;
        input.value = value1;
        value = value1;
        // The counter reads length over characterLimit, e.g. "5/20" for a five-letter entry.
        word.text = string.Format("{0}/{1}", input.value.Length, input.characterLimit);
        MineriaExtensions.GetEventListener(container).onClick = onInputClick;
        MineriaExtensions.GetEventListener(input).onSelect = onInputSelected;
        input.onChange.Add(new EventDelegate(onInputChange));
        MineriaExtensions.GetEventListener(DialogObject, "sButtonCancel").onClick = onCancelClick;
        MineriaExtensions.GetEventListener(DialogObject, "sButtonConfirm").onClick = onConfirmClick;
        MineriaExtensions.GetEventListener(DialogObject, "sClose").onClick = onCloseClick;
    }

    private void _Cancel()
    {
        // Null and empty count as the same text, so an untouched empty field closes without
        // asking.
        if (input.value == value || string.IsNullOrEmpty(input.value) && string.IsNullOrEmpty(value))
        {
            CloseDialog();
        }
        else
        {
            // The close decision is left to _Dismissed, which receives the chosen button index.
            ConfirmDialog.fzp(Localization.Get("generic_exit_content"), Localization.Get("OK")).fzp(new ConfirmDialog.ConfirmCallback(_Dismissed));
        }
    }

    private void onInputClick(GameObject go)
    {
        // The field is enabled only when its container is tapped and is disabled again when it
        // loses focus, so typing needs that tap.
        input.enabled = true;
        input.isSelected = true;
    }

    private void onInputSelected(GameObject go, bool value)
    {
        if (!value)
        {
            input.enabled = false;
        }
    }

    private void onInputChange()
    {
        word.text = string.Format("{0}/{1}", input.value.Length, input.characterLimit);
    }

    private void onCancelClick(GameObject go)
    {
        _Cancel();
    }

    private void onConfirmClick(GameObject go)
    {
        // Only notifies the listeners; this handler neither closes nor checks the dialog.
        onModified.Invoke(this);
    }

    private void onCloseClick(GameObject go)
    {
        onModified.Invoke(this);
    }

    private void _Dismissed(int index)
    {
        // Only index 0 closes; any other choice keeps the dialog open with its edits.
        if (index == 0)
        {
            CloseDialog();
        }
    }
}
