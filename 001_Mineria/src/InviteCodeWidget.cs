/*
 * Fills an invite panel with three items: the player's friend id split into groups of three, a
 * share-limit text, and the referral count against the maximum. One button copies the raw friend
 * id to the clipboard and confirms with a message box; the other control opens a message dialog.
 * Reposition sizes the id label to the widget and moves that control below the label's printed
 * text. It then grows the widget to fit.
 */
using System.Text;
using Mineria.Data;
using UnityEngine;

internal sealed class InviteCodeWidget : DisposableObject {
	private UIWidget _widget;
	private UILabel _myNo;
	private UILabel _referCount;
	private GameObject _myNoCopy;
	public InviteCodeWidget(UIWidget wnd) {
		_widget = wnd;

		_widget.GetChild<UILabel>( StringTable.Get2( 1990699686 ), StringTable.Get2( 1990721185 ), StringTable.Get2( 1990699542 ) ).text =
			FormatInviteCode();
		_myNoCopy = _widget.GetChild( StringTable.Get2( 1990713693 ) );
		_myNoCopy.GetEventListener().onClick = OnCopy;

		_myNo = wnd.GetChild<UILabel>( StringTable.Get2( 1990699686 ), StringTable.Get2( 1990712101 ) );
		_myNo.text = TimeFormatter.FormatLocalized( StringTable.Get2( 1990713687 ), new object[] { GameConfig.Current.MaxShareCount } );

		GameObject btnCopy = wnd.GetChild( StringTable.Get2( 1990713610 ) );
		btnCopy.GetEventListener().onClick = OnCopyMyNoBtn;
		_referCount = wnd.GetChild<UILabel>( StringTable.Get2( 1990699686 ), StringTable.Get2( 1990713605 ) );
		_referCount.text = TimeFormatter.FormatLocalized( StringTable.Get2( 1990713642 ), new object[] { Player.Current.ReferredUserCount, GameConfig.Current.MaxShareCount } );
	}

	public UIWidget GetParentWidget() {
		return _widget;
	}

	public string FormatInviteCode() {
		StringBuilder sb = new StringBuilder();
		string _myNoStr = Player.Current.FriendID;
		// Groups are taken from the left, and the last group may be short. For example, "12345678"
		// becomes "123 456 78"; Trim drops the space after the final group, and an empty id gives
		// an empty string.
		for( int i = 0; i < _myNoStr.Length; i += 3 ) {
			sb.Append( _myNoStr, i, Mathf.Min( 3, _myNoStr.Length - i ) );
			sb.Append( ' ' );
		}
		return sb.ToString().Trim();
	}

	public void Reposition() {
		// The label is kept 200 units narrower than the widget, so its printed height reflects the
		// wrapped text.
		_myNo.width = (int)_widget.width - 200;
		Vector3 currentpos = _myNo.transform.localPosition;
		// For example, a label at y = -50 printing 40 units tall puts the control at y = -190, and
		// the widget height becomes 190 + 100 = 290.
		currentpos.y -= ( _myNo.printedSize.y + 100f );
		_myNoCopy.transform.localPosition = currentpos;
		_widget.height = (int)Mathf.Abs( currentpos.y ) + 100;
		// Anchors are reset after the height change so children follow the new size.
		UiRefresh.ResetAnchorsRecursive( _widget.gameObject );
	}
	protected override void _DisposeInternal() {
	}

	#region Button Event

	private static void OnCopy(GameObject go) {
		MessageDialog2.CreateMessage( Localization.Get( StringTable.Get2( 1990713549 ) ), Localization.Get( StringTable.Get2( 1990713559 ) ) );
	}
	private static void OnCopyMyNoBtn( GameObject go ) {
		Clipboard.Copy( Player.Current.FriendID );
		MessageBox.Show( Localization.Get( StringTable.Get2( 1990713590 ) ) );
	}
	#endregion
}
