/*
 * Modal dialog in the upper position that shows a count formatted with a format string, and that
 * can be dismissed by tapping the background. Tapping its content closes the dialog and then calls
 * the registered dismiss listeners.
 */
using System.Runtime.CompilerServices;
using Mineria.GUI;
using UnityEngine;

public sealed class ConfirmDialog2 : UIDialog {
	private System.Action _callback;

	/// <summary>
	/// Synchronized locks the instance, so listeners added or removed from several threads do not
	/// lose updates to the delegate.
	/// </summary>
	[MethodImpl( MethodImplOptions.Synchronized )]
	public void AddDismissListener( System.Action cb ) {
		_callback += cb;
	}

	[MethodImpl( MethodImplOptions.Synchronized )]
	public void RemoveDismissListener( System.Action cb ) {
		_callback -= cb;
	}

	protected void _InitializeDialog( long exp_count ) {
		_backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
		_position = UIDialog.DefaultPosition.Upper;

		DialogObject.GetChild<UILabel>( StringTable.Get2( 1990657801 ), StringTable.Get2( 1990707183 ) ).text = exp_count.ToString( StringTable.Get2( 1990700658 ) );
		DialogObject.GetEventListener( StringTable.Get2( 1990657801 ) ).onClick = OnContentClicked;
	}

	public static ConfirmDialog2 Show( long exp_count ) {
		return CreateDialog<ConfirmDialog2>( DialogRoot.GetRoot(), StringTable.Get2( 1990657795 ), exp_count );
	}

	private void OnContentClicked( GameObject go ) {
		// With no listener registered, tapping the content does nothing and the dialog stays open.
		if( _callback != null ) {
			CloseDialog();
			_callback();
		}
	}
}
