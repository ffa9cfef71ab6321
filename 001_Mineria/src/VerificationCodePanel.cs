/*
 * Drives an email registration panel with four validated fields, a verify button under a cooldown
 * and a create button. Each field change validates locally, and the email and code fields also
 * send a server check whose reply goes to a small state object. Verify sends the email, starts a
 * two-minute cooldown and, on success, stores the email in Player.Current. The cooldown end is
 * kept in _LastVerified and in PlayerPrefs. While it runs, the panel is registered with
 * UpdateManager and OnUpdate redraws the countdown on each update until the end passes. Create
 * needs a stored email and all four fields marked Valid.
 */
using System;
using fastJSON;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

public sealed partial class VerificationCodePanel : Mineria.GUI.UIControl, IUpdatable {
	private DialogResult parentDialog;
	private ValidatedInputField email;
	private ValidatedInputField code;
	private ValidatedInputField password1;
	private ValidatedInputField password2;
	private UISprite spriteVerify;
	private UILabel labelVerify;
	private Collider Verifier;
	/// <summary>
	/// Lazily loaded cooldown end; it is null until GetCooldownEnd first reads it.
	/// </summary>
	private DateTime? _LastVerified;
	public VerificationCodePanel(GameObject parent, Mineria.GUI.UIDialog parentDialog) : base(StringTable.Get2(1990700392), parent) {
		this.parentDialog = parentDialog as DialogResult;


		var x = StorageHelper.GetUiSize();
		var area = UIObject.GetChild<UIWidget>(StringTable.Get2(1990699686));
		// Area width and position follow the UI size: a 1920 by 1080 UI gives a width of 1270 and
		// a y position of 420.
		area.width = (int)(x.x - 650);
		area.transform.localPosition = new Vector3(-5, (x.y / 2) - 120, 0);


		email = new ValidatedInputField(area.GetChild<UIInput>(StringTable.Get2(1990699626)));
		email.AddChangeListener(OnInputEmail);
		// A previously saved email is shown and marked Valid without a server check.
		if( !string.IsNullOrEmpty(Player.Current.email) )
		{
			email.GetInputField().value = Player.Current.email;
			email.SetStatus(ValidatedInputField.InputStatus.Valid);
		}
		Verifier = area.GetChild<Collider>( StringTable.Get2(1990700297), StringTable.Get2(1990700305) );
		spriteVerify = area.GetChild<UISprite>( StringTable.Get2(1990700297), StringTable.Get2(1990700305) );
		labelVerify = area.GetChild<UILabel>( StringTable.Get2(1990700297), StringTable.Get2(1990700305), StringTable.Get2(1990699542) );
		area.GetChild( StringTable.Get2(1990700297), StringTable.Get2(1990700305) ).GetEventListener().onClick = OnClickVerify;

		code = new ValidatedInputField(area.GetChild<UIInput>(StringTable.Get2(1990700334)));
		code.AddChangeListener(OnInputCode);

		password1 = new ValidatedInputField(area.GetChild<UIInput>(StringTable.Get2(1990700337)));
		password1.AddChangeListener(OnInputPassword1);

		password2 = new ValidatedInputField(area.GetChild<UIInput>(StringTable.Get2(1990700248)));
		password2.AddChangeListener(OnInputPassword2);
		area.GetChild( StringTable.Get2(1990700256), StringTable.Get2(1990700305) ).GetEventListener().onClick = OnClickCreate;

		// Sets the verify button's initial mode, loading any stored cooldown.
		OnUpdate();
	}

	protected DateTime GetCooldownEnd() {
		// With nothing stored, the default is now, so the cooldown counts as over and the button
		// starts enabled.
		if (!_LastVerified.HasValue) StartCooldown(JSON.FromJson<DateTime>(PlayerPrefs.GetString(StringTable.Get2(1990700279), DateTime.Now.ToJson())));
		return _LastVerified.Value;
	}

	protected void StartCooldown(DateTime value) {
		// The field is set before OnUpdate runs, so OnUpdate's call back into GetCooldownEnd finds
		// a value instead of recursing.
		_LastVerified = value;
		PlayerPrefs.SetString( StringTable.Get2(1990700279), value.ToJson() );

		OnUpdate();
		// Only a future end needs per-update callbacks; OnUpdate unregisters once the end passes.
		if (value > DateTime.Now) UpdateManager.RegisterCallback(this, default(UpdateManager.UpdateInterval));
	}

	protected override void _DisposeInternal() {
		// Unregistering first stops further OnUpdate calls while the fields are torn down.
		UpdateManager.UnregisterCallback(this, default(UpdateManager.UpdateInterval));
		ReferenceUtil.DestroyAndClear(ref email);
		ReferenceUtil.DestroyAndClear(ref code);
		ReferenceUtil.DestroyAndClear(ref password1);
		ReferenceUtil.DestroyAndClear(ref password2);

		base._DisposeInternal();
	}

	/// <summary>
	/// Runs on any change to either password field, so both are rechecked together and an error for
	/// one can appear while typing in the other. Empty fields become Invalid with no message.
	/// password1 needs at least 6 characters, so abc fails, and password2 must equal password1
	/// exactly.
	/// </summary>
	private void CheckPasswords() {
		if (!string.IsNullOrEmpty(password1.GetInputField().value)) {
			password1.SetStatus(ValidatedInputField.InputStatus.Normal);
			if (!string.IsNullOrEmpty(password1.GetInputField().value) && password1.GetInputField().value.Length >= 6) {
				password1.SetStatus(ValidatedInputField.InputStatus.Valid);
			}
			else {
				password1.SetStatus(ValidatedInputField.InputStatus.Invalid);
				MessageBox.ShowError( Localization.Get( StringTable.Get2(1990700193) ) );
			}
		}
		else {
			password1.SetStatus(ValidatedInputField.InputStatus.Invalid);
		}

		if (!string.IsNullOrEmpty(password2.GetInputField().value)) {
			password2.SetStatus(ValidatedInputField.InputStatus.Normal);
			if (!string.IsNullOrEmpty(password2.GetInputField().value) && password2.GetInputField().value == password1.GetInputField().value) {
				password2.SetStatus(ValidatedInputField.InputStatus.Valid);
			}
			else {
				password2.SetStatus(ValidatedInputField.InputStatus.Invalid);
				MessageBox.ShowError( Localization.Get( StringTable.Get2(1990700101) ) );
			}
		}
		else {
			password2.SetStatus(ValidatedInputField.InputStatus.Invalid);
		}
	}

	public void OnUpdate() {
		if (_isDisposed) return;
		// While the end lies ahead, the button's collider is disabled and the label shows the
		// remaining time. Once the end passes, the collider is re-enabled and callbacks stop.
		if (GetCooldownEnd() > DateTime.Now) {
			SetModeVerify();
			labelVerify.text = TimeFormatter.FormatDuration(GetCooldownEnd() - DateTime.Now);
		}
		else {
			SetModeAlready();
			labelVerify.text = Localization.Get(StringTable.Get2(1990700158));
			UpdateManager.UnregisterCallback(this, default(UpdateManager.UpdateInterval));
		}
	}

	private void SetModeAlready() {
		spriteVerify.spriteName = StringTable.Get2(1990700529);

		if (!Verifier.enabled) Verifier.enabled = true;
	}

	private void SetModeVerify() {
		spriteVerify.spriteName = StringTable.Get2(1990700509);
		if (Verifier.enabled) { 
			Verifier.enabled = false; 
		}
	}

	private void OnInputEmail(ValidatedInputField input) {
		var state = new NameInputState();
		state.nameInput = input;
		state.owner = this;
		// Empty input is marked Invalid with no message. A valid address is set to Normal and sent
		// to the account service; nothing here marks it Valid.
		if (!string.IsNullOrEmpty(state.nameInput.GetInputField().value)) {
			state.nameInput.SetStatus(ValidatedInputField.InputStatus.Normal);
			if (TimeFormatter.IsValidName(state.nameInput.GetInputField().value)) {
				var service = new AccountService();
				var info = new ClaimRewardPayload();
				info.Email = email.GetInputField().value;
				var request = service.Send(info);
				var handler = request.GetMainThreadHandler();
				// Adding to the existing handler keeps any handler already set on the request.
				handler += state.OnResponse;
				request.SetMainThreadHandler(handler);
			}
			else {
				state.nameInput.SetStatus(ValidatedInputField.InputStatus.Invalid);
				MessageBox.ShowError(Localization.Get(StringTable.Get2(1990700063)));
			}
		}
		else {
			state.nameInput.SetStatus(ValidatedInputField.InputStatus.Invalid);
		}
	}

	private void OnClickVerify(GameObject go) {
		// Verification is offered only to a player without an account.
		if (Player.Current.account == null) {
			if (!string.IsNullOrEmpty(email.GetInputField().value) && TimeFormatter.IsValidName(email.GetInputField().value)) {
				var service = new CodeService();
				var info = new PlayerRequest();
				info.DeviceId = email.GetInputField().value;
				var request = service.Send(info);
				var handler = request.GetMainThreadHandler();
				handler += OnVerifyEmailRequest;
				request.SetMainThreadHandler(handler);
				// The 120000 ms cooldown, two minutes, starts as soon as the request is sent,
				// before any reply.
				StartCooldown(DateTime.Now.AddMilliseconds(120000d));
				MessageBox.ShowInfo(Localization.Get(StringTable.Get2(1990700080)));
			}
			else {
				MessageBox.ShowError(Localization.Get(StringTable.Get2(1990700063)));
			}
		}
		else {
			MessageBox.ShowError(Localization.Get(StringTable.Get2(1990700419)));
		}
	}

	private void OnInputCode(ValidatedInputField input) {
		var state = new EmailInputState();
		state.emailInput = input;
		state.owner = this;
		// A non-empty code is sent to the server as the request's Version; an empty one is marked
		// Invalid.
		if (!string.IsNullOrEmpty(state.emailInput.GetInputField().value)) {
			state.emailInput.SetStatus(ValidatedInputField.InputStatus.Normal);
			var request = new GuildListRequest();
			var info = new PlayerRequest();
			info.Version = state.emailInput.GetInputField().value;
			request.Send(info).SetMainThreadHandler(state.OnResponse);
		}
		else {
			state.emailInput.SetStatus(ValidatedInputField.InputStatus.Invalid);
		}
	}

	private void OnInputPassword1(ValidatedInputField input) {
		CheckPasswords();
	}

	private void OnInputPassword2(ValidatedInputField input) {
		CheckPasswords();
	}

	private void OnClickCreate(GameObject go) {
		// With an account present or no stored email, the click does nothing and shows no message.
		if (Player.Current.account == null && Player.Current.email != null) {
			// Checks run in field order and stop at the first failing field, showing only its
			// error.
			if (!string.IsNullOrEmpty(email.GetInputField().value) && email.GetStatus() == ValidatedInputField.InputStatus.Valid) {
				if (!string.IsNullOrEmpty(code.GetInputField().value) && code.GetStatus() == ValidatedInputField.InputStatus.Valid) {
					if (!string.IsNullOrEmpty(password1.GetInputField().value) && password1.GetStatus() == ValidatedInputField.InputStatus.Valid) {
						if (!string.IsNullOrEmpty(password2.GetInputField().value) && password2.GetStatus() == ValidatedInputField.InputStatus.Valid) {
							var state = new RegisterState();
							state.owner = this;
							state.session = DataCache.Create();
							var service = new RegisterService();
							var info = new PlayerRequest();
							// The code travels in Version and the first password in Locale; the
							// email is not added to this request.
							info.Version = code.GetInputField().value;
							info.Locale = password1.GetInputField().value;
							var request = service.Send(info);
							var handler = request.GetMainThreadHandler();
							handler += state.OnResponse;
							request.SetMainThreadHandler(handler);
						}
						else {
							MessageBox.ShowError(Localization.Get(StringTable.Get2(1990700101)));
						}
					}
					else {
						MessageBox.ShowError( Localization.Get( StringTable.Get2(1990700193) ) );
					}
				}
				else {
					MessageBox.ShowError( Localization.Get( StringTable.Get2(1990701012) ) );
				}
			}
			else {
				MessageBox.ShowError(Localization.Get(StringTable.Get2(1990700063)));
			}
		}
	}

	/// <summary>
	/// On failure, the cooldown end is reset to now, which ends it at once and re-enables the
	/// verify button.
	/// </summary>
	private void OnVerifyEmailRequest(AccountResponse response, Message message) {
		if (BaseResponse.SUCCESS(response)) {
			// Stores the field's current value, which may differ from the one sent if it was
			// edited since.
			Player.Current.email = email.GetInputField().value;
		}
		else StartCooldown(DateTime.Now);
	}

	private sealed partial class NameInputState {
		internal ValidatedInputField nameInput;
		internal VerificationCodePanel owner;
	}

	private sealed partial class EmailInputState {
		internal ValidatedInputField emailInput;
		internal VerificationCodePanel owner;
	}

	private sealed partial class RegisterState {
		internal DataCache session;
		internal VerificationCodePanel owner;
	}
}
