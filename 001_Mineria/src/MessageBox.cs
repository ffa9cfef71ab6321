/*
 * Every info and error factory opens a new box at once under the dialog root, outside the queue;
 * only Enqueue uses s_pending. A queued box is remembered in s_queued. Its _DestroyDialog clears
 * that field and shows the next message, so queued boxes never overlap each other, though direct
 * ones can appear beside them. Error factories add the localized error title, and info ones use an
 * empty title.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

/// <summary>
/// A short message with an OK button. Errors carry the error title. Queued messages are shown one
/// at a time, the next when the previous closes. When an action is added, tapping the message runs
/// it and closes the box; OK only closes it. An observer runs once the box has closed, however it
/// closed.
/// </summary>
public sealed class MessageBox : UIDialog
{
	/// <summary>
	/// Texts waiting for their turn, shared by every caller.
	/// </summary>
	private static readonly Queue<string> s_pending = new Queue<string>();
	/// <summary>
	/// The open queued box, or null when there is none; boxes opened directly never set it.
	/// </summary>
	private static MessageBox s_queued;

	private DisposableEvent _actions = new DisposableEvent();
	private StyledButton _okButton;
	/// <summary>
	/// Holds at most one observer; a later SetObserver replaces the earlier one.
	/// </summary>
	private Action _observer;

	public MessageBox()
	{
	}

	protected void _InitializeDialog(string title, string text)
	{
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		_position = DefaultPosition.Upper;

		this.GetChildComponent<UILabel>("_title").text = title;
		this.GetChildComponent<UILabel>("_message").text = text;
		_okButton = StyledButton.Create(StyledButton.CreateOption(Localization.Get("id_ok"), StyledButton.ButtonStyle.Normal), DialogObject.GetChild("_bottomButtonContainer"));
		// OK only closes the box; it never runs the actions.
		_okButton.UIObject.GetEventListener().onClick = delegate(GameObject go) { CloseDialog(); };
	}

	public void AddAction(Action action)
	{
		// The message label gets its click handler only with the first action, so a box without
		// actions ignores taps on its text.
		if (!_actions.HasListener)
		{
			GetEventListner("_message").onClick = OnMessageClicked;
		}
		_actions.Register(action);
	}

	public MessageBox SetObserver(Action observer)
	{
		_observer = observer;
		return this;
	}

	private void OnMessageClicked(GameObject go)
	{
		// The actions run before the box closes.
		_actions.Invoke();
		CloseDialog();
	}

	protected override void _DestroyDialog()
	{
		_actions.Dispose();
		ReferenceUtil.DestroyAndClear(ref _okButton);
		base._DestroyDialog();
		// The observer is handed to UpdateManager rather than run inline, and only after the base
		// teardown.
		if (_observer != null)
		{
			UpdateManager.BeginInvoke(_observer);
		}
		// Only the queued box moves the queue on; the next message opens from here as that box is
		// destroyed.
		if (s_queued == this)
		{
			s_queued = null;
			ShowPending();
		}
	}

	private static MessageBox _Open(string title, string text)
	{
		return CreateDialog<MessageBox>(DialogRoot.kiu(), StringTable.Get2(1990669468), title, text);
	}

	private static MessageBox _Info(string text)
	{
		return _Open(string.Empty, text);
	}

	private static MessageBox _Error(string text)
	{
		return _Open(Localization.Get(StringTable.Get2(1990699327)), text);
	}

	private static string _Text(ServerErrorCode code)
	{
		// The enum member's name is the localization key, so a code named Foo looks up "Foo".
		return Localization.Get(code.ToString());
	}

	/// <summary>
	/// Shows the next queued message unless a queued one is still open.
	/// </summary>
	public static void ShowPending()
	{
		if (s_queued == null && s_pending.Count > 0)
		{
			s_queued = _Info(s_pending.Dequeue());
		}
	}

	public static void Enqueue(string text)
	{
		// While a queued box is open, this only stores the text; it appears when that box closes.
		s_pending.Enqueue(text);
		ShowPending();
	}

	/// <summary>
	/// These three names also go through the queue.
	/// </summary>
	public static void Enqueue(ServerErrorCode code) { Enqueue(_Text(code)); }
	public static void EnqueueNormal(string text) { Enqueue(text); }
	public static void brx(string text) { Enqueue(text); }

	/// <summary>
	/// From here on, every factory opens a box at once and bypasses the queue.
	/// </summary>
	public static MessageBox Show(string text) { return _Info(text); }
	public static MessageBox Show(ServerErrorCode code) { return _Info(_Text(code)); }
	public static MessageBox Message(string text) { return _Info(text); }
	public static MessageBox Message(ServerErrorCode code) { return _Info(_Text(code)); }
	public static MessageBox brv(string text) { return _Info(text); }
	public static MessageBox brv(ServerErrorCode code) { return _Info(_Text(code)); }
	public static MessageBox Info(string text) { return _Info(text); }
	public static MessageBox ShowInfo(string text) { return _Info(text); }
	public static MessageBox ShowMessage(string text) { return _Info(text); }
	public static MessageBox ShowNotice(string text) { return _Info(text); }
	public static MessageBox ShowToast(string text) { return _Info(text); }
	public static MessageBox Notify(string text) { return _Info(text); }

	/// <summary>
	/// These use the error title; ShowWarning and the alert names behave the same as ShowError.
	/// </summary>
	public static MessageBox ShowError(string text) { return _Error(text); }
	public static MessageBox ShowError(ServerErrorCode code) { return _Error(_Text(code)); }
	public static MessageBox ShowWarning(string text) { return _Error(text); }
	public static MessageBox ShowAlert(string text) { return _Error(text); }
	public static MessageBox DisplayAlert(string text) { return _Error(text); }
	public static MessageBox Alert(string text) { return _Error(text); }
	public static MessageBox brw(string text) { return _Error(text); }
}
