/*
 * Wraps a UIInput with a status icon: SetStatus stores the state, and OnStateChange redraws the
 * icon and label. Selecting the field resets it to Invalid. Deselecting fires the change
 * listeners, so a listener can validate the value and report back through SetStatus.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed partial class ValidatedInputField : DisposableObject
{
	private UISprite _iconView;

	/// <summary>
	/// When Shown, a Valid state rewrites the label with string-table text around the value.
	/// </summary>
	public ValueDisplayMode DisplayMode;

	/// <summary>
	/// When Matched, an Error state turns the label red.
	/// </summary>
	public ColorMode TextColorMode;

	private InputStatus _state;

	private UIInput _input;

	private DisposableEvent _stateChange = new DisposableEvent();

	public ValidatedInputField(UIInput input)
	{
		_input = input;
		_iconView = _input.GetChild<UISprite>("_icon");
		_input.GetEventListener().onSelect = OnSelectChange;
		// Starts Invalid, which hides the icon.
		SetStatus(InputStatus.Invalid);
		DisplayMode = ValueDisplayMode.Hidden;
		TextColorMode = ColorMode.Normal;
	}

	public void AddChangeListener(InputChangedHandler handler)
	{
		_stateChange.Register(handler);
	}

	public void RemoveChangeListener(InputChangedHandler handler)
	{
		_stateChange.Unregister(handler);
	}

	/// <summary>
	/// Returns current state of the input
	/// </summary>
	/// <returns> ValidatedInputField.InputStatus</returns>
	public InputStatus GetStatus()
	{
		return _state;
	}

	/// <summary>
	/// Sets the state of the input
	/// </summary>
	/// <param name="newState"> New State</param>
	public void SetStatus(InputStatus newState)
	{
		_state = newState;
		OnStateChange();
	}

	/// <summary>
	/// Returns the UIInput object
	/// </summary>
	/// <returns> UIInput object</returns>
	public UIInput GetInputField()
	{
		return _input;
	}

	/// <summary>
	/// Disposing drops all registered change listeners.
	/// </summary>
	protected override void _DisposeInternal()
	{
		_stateChange.Dispose();
	}

	private void OnSelectChange(GameObject go, bool selected)
	{
		if (selected)
		{
			SetStatus(InputStatus.Invalid);
		}
		else
		{
			// Losing focus only notifies listeners; setting the status is left to them.
			_stateChange.Invoke(this);
		}
	}

	private void OnStateChange()
	{
		// Redraws are skipped once disposed.
		if (_isDisposed)
		{
			return;
		}
		switch (_state)
		{
		case InputStatus.Invalid:
			_iconView.gameObject.SetActive(false);
			break;
		case InputStatus.Valid:
			_iconView.gameObject.SetActive(true);
			_iconView.spriteName = "yes_circle";
			// Valid and Error reset the rotation and stop AutoRotate, so an icon left spinning by
			// Loading shows upright.
			_iconView.transform.localRotation = Quaternion.identity;
			_iconView.GetComponent<AutoRotate>().enabled = false;
			if (DisplayMode == ValueDisplayMode.Shown)
			{
				_input.label.supportEncoding = true;
				_input.label.text = StringTable.Get2(1990719380) + _input.value + StringTable.Get2(1990716116);
			}
			break;
		case InputStatus.Error:
			_iconView.gameObject.SetActive(true);
			_iconView.spriteName = "no_circle";
			_iconView.transform.localRotation = Quaternion.identity;
			_iconView.GetComponent<AutoRotate>().enabled = false;
			if (TextColorMode == ColorMode.Matched)
			{
				_input.label.color = Color.red;
			}
			break;
		case InputStatus.Loading:
			_iconView.gameObject.SetActive(true);
			_iconView.spriteName = "wait_circle";
			// Loading turns on AutoRotate so the wait icon spins.
			_iconView.GetComponent<AutoRotate>().enabled = true;
			break;
		}
	}

	public delegate void InputChangedHandler(ValidatedInputField field);
}
