/*
 * Builds a modal dialog from a title, a text and button options, and lays the buttons out in one
 * centred row. Listeners are added through the fzp overloads in three shapes: the button index,
 * the dialog plus the clicked caption, or a plain action for index 0 only. Each overload returns
 * the dialog, so calls can chain. The static factories create the dialog under DialogRoot.kiu()
 * with a blocked background, and the other static and instance names forward to them.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

/// <summary>
/// A title, a text and a row of buttons. A click tells the listeners the button's index (0 is the
/// first, the confirming one) and then closes the dialog. Closing it any other way tells nobody.
/// </summary>
public sealed class ConfirmDialog : UIDialog
{
	public delegate void ConfirmCallback(int index);

	public delegate void ButtonCallback(ConfirmDialog dialog, string caption);

	private DisposableEvent _listeners = new DisposableEvent();
	private StyledButton[] _buttons;

	public ConfirmDialog()
	{
	}

	protected void _InitializeDialog(string title, string text, StyledButton.ButtonOption[] options, BackgroundMode mode)
	{
		_backgroundMode = mode;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_position = DefaultPosition.Center;

		this.GetChildComponent<UILabel>("_title").text = title;
		this.GetChildComponent<UILabel>("_message").text = text;
		GameObject container = DialogObject.GetChild("_bottomButtonContainer");
		_buttons = new StyledButton[options.Length];
		// The width starts with the gaps: n buttons need n-1 gaps of 20, so three buttons start
		// from 40 before their own widths are added.
		int width = 20 * (options.Length - 1);
		for (int i = 0; i < options.Length; i++)
		{
			// The loop variable is copied for each pass because a for-loop variable is shared by
			// every closure; without the copy, every button would report the final value of i.
			int index = i;
			_buttons[i] = StyledButton.Create(options[i], container);
			_buttons[i].UIObject.GetEventListener().onClick = delegate(GameObject go) { OnButtonClicked(index); };
			width += _buttons[i].GetWidth();
		}
		// One centred row with 20-unit gaps.
		float x = width / -2f;
		// x is the left edge of the current button, and each button is placed at its centre.
		// Example: widths 100 and 60 give a total of 180, so x starts at -90. The first centre is
		// -90+50 = -40; x moves to 30, so the second centre is 30+30 = 60.
		for (int i = 0; i < _buttons.Length; i++)
		{
			_buttons[i].UIObject.transform.localPosition = new Vector3(x + _buttons[i].GetWidth() / 2f, 0f, 0f);
			x += _buttons[i].GetWidth() + 20;
		}
	}

	private void OnButtonClicked(int index)
	{
		// Listeners run before CloseDialog, so they see the dialog still open; the caption
		// overload reads _buttons during this call.
		_listeners.Invoke(this, index);
		CloseDialog();
	}

	protected override void _DestroyDialog()
	{
		_listeners.Dispose();
		for (int i = 0; i < _buttons.Length; i++)
		{
			_buttons[i].Dispose();
		}
		base._DestroyDialog();
	}

	public ConfirmDialog fzp(ConfirmCallback callback)
	{
		_listeners.Register(new Action<ConfirmDialog, int>((d, i) => callback(i)));
		return this;
	}

	public ConfirmDialog fzp(ButtonCallback callback)
	{
		// The caption is read from the clicked button at click time.
		_listeners.Register(new Action<ConfirmDialog, int>((d, i) => callback(d, d._buttons[i].GetCaption())));
		return this;
	}

	/// <summary>
	/// The action runs only for the confirming button.
	/// </summary>
	public ConfirmDialog fzp(Action onConfirm)
	{
		// Any index other than 0, such as Cancel in the question dialog, is ignored by this
		// listener.
		_listeners.Register(new Action<ConfirmDialog, int>((d, i) => { if (i == 0) onConfirm(); }));
		return this;
	}

	/// <summary>
	/// These three instance names all register an index callback through fzp.
	/// </summary>
	public ConfirmDialog Show(ConfirmCallback callback) { return fzp(callback); }
	public ConfirmDialog SetCallback(ConfirmCallback callback) { return fzp(callback); }
	public ConfirmDialog OnAction(ConfirmCallback callback) { return fzp(callback); }

	/// <summary>
	/// Every static factory ends here with its chosen parent, options and background mode.
	/// </summary>
	public static ConfirmDialog fzp(GameObject parent, string title, string text, StyledButton.ButtonOption[] options, BackgroundMode mode)
	{
		return CreateDialog<ConfirmDialog>(parent, StringTable.Get2(1990669468), title, text, options, mode);
	}

	/// <summary>
	/// One button with the given caption.
	/// </summary>
	public static ConfirmDialog fzp(string title, string text, string button)
	{
		// There is one Normal-style button, so its click always reports index 0.
		return fzp(DialogRoot.kiu(), title, text, StyledButton.CreateOptions(new string[] { button }, StyledButton.ButtonStyle.Normal), BackgroundMode.Blocked);
	}

	/// <summary>
	/// A question: confirm (0) and cancel (1).
	/// </summary>
	public static ConfirmDialog fzp(string title, string text)
	{
		// OK comes first, so it is index 0 and fires the fzp(Action) listeners; Cancel is index 1.
		StyledButton.ButtonOption[] options = new StyledButton.ButtonOption[]
		{
			StyledButton.CreateOption(Localization.Get("id_ok"), StyledButton.ButtonStyle.Good),
			StyledButton.CreateOption(Localization.Get("id_cancel"), StyledButton.ButtonStyle.No)
		};
		return fzp(DialogRoot.kiu(), title, text, options, BackgroundMode.Blocked);
	}

	/// <summary>
	/// These four names all open the OK/Cancel question.
	/// </summary>
	public static ConfirmDialog fzq(string title, string text) { return fzp(title, text); }
	public static ConfirmDialog Show(string title, string text) { return fzp(title, text); }
	public static ConfirmDialog ShowDialog(string title, string text) { return fzp(title, text); }
	public static ConfirmDialog ShowQuestion(string title, string text) { return fzp(title, text); }

	/// <summary>
	/// A notice with a single OK button.
	/// </summary>
	public static ConfirmDialog Alert(string title, string text) { return fzp(title, text, Localization.Get("id_ok")); }
	/// <summary>
	/// Same as Alert: one localized OK button.
	/// </summary>
	public static ConfirmDialog Create(string title, string text) { return Alert(title, text); }
}
