/*
 * Modal dialog for replying to a received mail. It shows the original subject with a reply prefix,
 * a trimmed preview of the body, the sender's attachment view and a character counter. The reply
 * draft is restored from PlayerPrefs on open and written back when the dialog is destroyed, so
 * closing without sending keeps it. Sending builds a MailRequest from the prefixed subject, the
 * typed text and the original sender, then closes the dialog without waiting. The stored draft is
 * emptied only when the server reports success.
 */
using Mineria.GUI;
using Mineria.Network;
using UnityEngine;

public sealed class MailReplyDialog : UIDialog {
	private MailItem _info;

	private UIInput _descriptionInput;
	private GameObject _select;

	private UILabel _descriptionText;
	private UILabel _countText;
	private UILabel _reason;
	private AttachmentView _portrait;

	protected void _InitializeDialog( MailItem info ) {
		_backgroundMode = UIDialog.BackgroundMode.Blocked;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;

		UiLayout.Adjust( DialogObject );

		this._info = info;

		this._descriptionText = this.DialogObject.GetChild<UILabel>( StringTable.Get2( 1990706685 ), StringTable.Get2( 1990699542 ) );
		this._countText = this.DialogObject.GetChild<UILabel>( StringTable.Get2( 1990712651 ), StringTable.Get2( 1990662388 ) );
		this._reason = this.DialogObject.GetChild<UILabel>( StringTable.Get2( 1990715210 ), StringTable.Get2( 1990666802 ) );
		this._portrait = new AttachmentView( this.DialogObject.GetChild( StringTable.Get2( 1990712651 ), StringTable.Get2( 1990713168 ) ) );

		this._select = this.DialogObject.GetChild( StringTable.Get2( 1990712651 ) );
		this._descriptionInput = this._select.GetChild<UIInput>( StringTable.Get2( 1990662288 ) );

		// The counter shows the current text length against the input's characterLimit;
		// CountChange keeps it current as the text changes.
		_countText.text = string.Format( StringTable.Get2( 1990720619 ), _descriptionInput.value.Length,
			_descriptionInput.characterLimit );

		// The subject gets the reply prefix at most once and is cut to 40 characters.
		_descriptionText.text = ( _MakeMessage( info.Subject ) ).LimitLengthTo( 40 );
		_reason.text = string.Format( StringTable.Get2( 1990667712 ), Localization.Get( StringTable.Get2( 1990719161 ) ),
			info.Body.LimitLengthTo( 50 ).Replace( '\r', ' ' ).Replace( '\n', ' ' ) );
		this._portrait.Init( info.Sender );

		_descriptionInput.value = PlayerPrefs.GetString( StringTable.Get2( 1990667753 ), string.Empty );
		// Tapping the select area enables and focuses the input. Losing selection disables it
		// again through the two-argument OnSelect.
		this._select.GetEventListener().onClick = OnSelect;
		this._descriptionInput.GetEventListener().onSelect = OnSelect;
		this._descriptionInput.onChange.Add( new EventDelegate( CountChange ) );

		DialogObject.GetEventListener( StringTable.Get2( 1990662316 ) ).onClick = OnBackClick;
		DialogObject.GetEventListener( StringTable.Get2( 1990659163 ) ).onClick = OnContentClick;
		DialogObject.GetEventListener( StringTable.Get2( 1990662325 ) ).onClick = OnAcceptBtn;
	}

	protected override void _DestroyDialog() {
		PlayerPrefs.SetString( StringTable.Get2( 1990667753 ), _descriptionInput.value );
		base._DestroyDialog();
	}

	private void OnBackClick() {
		CloseDialog();
	}

	private void OnContentClick() {
		CloseDialog();
		MailViewer.Show( this._info );
	}

	private void OnAcceptBtn() {
		// An empty reply shows an error and leaves the dialog open.
		if( !string.IsNullOrEmpty( _descriptionInput.value ) ) {
			MailSender req = new MailSender();
			MailRequest request = new MailRequest();

			request.Mail = new MailItem();
			request.Mail.Subject = _MakeMessage( _info.Subject );
			request.Mail.Body = _descriptionInput.value;
			request.Mail.Sender = _info.Sender;
			req.Send( request ).SetMainThreadHandler( _OnRequestComplete );

			CloseDialog();
		} else {
			MessageBox.ShowError( Localization.Get( StringTable.Get2( 1990662251 ) ) );
		}
	}

	private string _MakeMessage( string message ) {
		// The localized prefix is added only when the subject does not already start with it, so
		// replying to a reply does not stack prefixes. For example, "Hi" is formatted with the
		// prefix, while a subject already starting with the prefix is returned unchanged.
		return !message.StartsWith( Localization.Get( StringTable.Get2( 1990719161 ) ) ) ? string.Format( StringTable.Get2( 1990718203 ), Localization.Get( StringTable.Get2( 1990719161 ) ), message ) : message;
	}

	public static MailReplyDialog Show( MailItem info ) {
		return CreateDialog<MailReplyDialog>( DialogRoot.GetRoot(), StringTable.Get2( 1990667663 ), info );
	}

	private void OnSelect( GameObject obj ) {
		_descriptionInput.enabled = true;
		_descriptionInput.isSelected = true;
	}

	private void OnSelect( GameObject obj, bool selected ) {
		if( !selected ) {
			_descriptionInput.enabled = false;
		}
	}

	private void CountChange() {
		_countText.text = string.Format( StringTable.Get2( 1990720619 ), _descriptionInput.value.Length,
			_descriptionInput.characterLimit );
	}
	/// <summary>
	/// These GameObject overloads adapt the click listener signature to the parameterless handlers
	/// above.
	/// </summary>
	private void OnBackClick( GameObject go ) {
		OnBackClick();
	}
	private void OnContentClick( GameObject go ) {
		OnContentClick();
	}
	private void OnAcceptBtn( GameObject go ) {
		OnAcceptBtn();
	}
	/// <summary>
	/// This handler is static and runs after the dialog has closed. On success it confirms to the
	/// player and clears the stored draft.
	/// </summary>
	private static void _OnRequestComplete(BaseResponse rsp, Message st ) {
		if( BaseResponse.SUCCESS( rsp ) ) {
			MessageBox.Show( Localization.Get( StringTable.Get2( 1990662359 ) ) );
			PlayerPrefs.SetString( StringTable.Get2( 1990667753 ), string.Empty );
		}
	}
}
