using Mineria.Network;

public sealed partial class VerificationCodePanel {
	private sealed partial class NameInputState {
		/// <summary>
		/// The address is usable only when the server accepts it.
		/// </summary>
		internal void OnResponse(ClaimRewardResponse response, Message message) {
			nameInput.SetStatus(BaseResponse.SUCCESS(response) ? ValidatedInputField.InputStatus.Valid : ValidatedInputField.InputStatus.Invalid);
		}
	}

	private sealed partial class EmailInputState {
		internal void OnResponse(AccountResponse response, Message message) {
			emailInput.SetStatus(BaseResponse.SUCCESS(response) ? ValidatedInputField.InputStatus.Valid : ValidatedInputField.InputStatus.Invalid);
		}
	}

	private sealed partial class RegisterState {
		/// <summary>
		/// The verified address becomes the player's account and the page closes.
		/// </summary>
		internal void OnResponse(AccountResponse response, Message message) {
			if (BaseResponse.SUCCESS(response)) {
				Player.Current.account = Player.Current.email;
				if (owner.parentDialog != null) {
					owner.parentDialog.CloseDialog();
				}
			}
		}
	}
}
