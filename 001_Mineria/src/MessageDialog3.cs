/*
 * Message dialog with a title, a message, an input field and a row of styled buttons. The static
 * Show helpers all end in ShowMessageWithConfigs, which creates the dialog with button options.
 * _InitializeDialog then builds and centres the buttons and gives each one a context object that
 * records its index for the click handler. Press listeners are kept in a DisposableEvent.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed partial class MessageDialog3 : UIDialog
{
	private UILabel _titleText;

	private UILabel _messageText;

	private UIInput _inputText;

	private StyledButton[] _buttons;

	private DisposableEvent _callback = new DisposableEvent();

	/// <summary>
	/// Registers a callback to be invoked when a dialog button is pressed.
	/// </summary>
	/// <param name="cb">Callback</param>
	public void AddPressListener(ButtonPressedHandler cb)
	{
		_callback.Register(cb);
	}

	/// <summary>
	/// Unregisters a callback registered earlier
	/// </summary>
	/// <param name="cb">Callback</param>
	public void RemovePressListener(ButtonPressedHandler cb)
	{
		_callback.Unregister(cb);
	}

	protected new void _InitializeDialog(string title, string message, StyledButton.ButtonOption[] buttons)
	{
		_messageText = this.GetChildComponent<UILabel>("_message");
		_messageText.text = message;
		_titleText = this.GetChildComponent<UILabel>("_title");
		_titleText.text = title;
		_inputText = this.GetChildComponent<UIInput>("_input");
		// num first sums the button widths plus 20 between each pair, then becomes the left edge
		// of the centred row.
		int num = 0;
		GameObject gameObject = DialogObject.GetChild("_bottomButtonContainer");
		_buttons = new StyledButton[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			ButtonClickContext context = new ButtonClickContext();
			context.owner = this;
			context.buttonIndex = i;
			_buttons[i] = StyledButton.Create(buttons[i], gameObject);
			_buttons[i].UIObject.GetEventListener().onClick = context.HandleClick;
			num += _buttons[i].GetWidth();
		}
		num += 20 * (buttons.Length - 1);
		// The message widens to fit the button row but never shrinks; the input label is 40
		// narrower.
		if (_messageText.width < num)
		{
			_messageText.width = num;
		}
		_inputText.label.width = _messageText.width - 40;
		num /= -2;
		for (int k = 0; k < _buttons.Length; k++)
		{
			// Each button is centred in its slot. Example: widths 100 and 140 give a row of 260,
			// so the centres are at -80 and 60.
			_buttons[k].UIObject.transform.localPosition = new Vector3(num + _buttons[k].GetWidth() / 2, 0f, 0f);
			num += _buttons[k].GetWidth() + 20;
		}
	}

	protected override void _DestroyDialog()
	{
		// Buttons are disposed after the base dialog has been destroyed.
		base._DestroyDialog();
		StyledButton[] buttons = _buttons;
		foreach (StyledButton button in buttons)
		{
			button.Dispose();
		}
	}

	public static MessageDialog3 ShowMessage(string title, string message)
	{
		// The single button label is the localised OK text.
		return ShowMessageIn(DialogRoot.GetRoot(), title, message, new string[1] { Localization.Get("id_ok") });
	}

	public static MessageDialog3 ShowMessageWithButton(string title, string message, string button)
	{
		return ShowMessageIn(DialogRoot.GetRoot(), title, message, new string[1] { button });
	}

	public static MessageDialog3 ShowMessageWithButtons(string title, string message, string[] buttonTag)
	{
		return ShowMessageIn(DialogRoot.GetRoot(), title, message, buttonTag);
	}

	public static MessageDialog3 ShowMessageIn(GameObject parent, string title, string message, string[] buttonTag)
	{
		return ShowMessageWithConfigs(parent, title, message, StyledButton.CreateOptions(buttonTag, StyledButton.ButtonStyle.Normal));
	}

	public static MessageDialog3 ShowMessageWithConfigs(GameObject parent, string title, string message, StyledButton.ButtonOption[] definition)
	{
		return UIDialog.CreateDialog<MessageDialog3>(parent, StringTable.Get2(1990669468), title, message, definition);
	}

	private sealed partial class ButtonClickContext
	{
		/// <summary>
		/// Lets the shared click handler report which button was pressed.
		/// </summary>
		internal int buttonIndex;

		internal MessageDialog3 owner;
	}

	/// <summary>
	/// index is the button's zero-based position in the row.
	/// </summary>
	public delegate void ButtonPressedHandler(string text, int index);
}
