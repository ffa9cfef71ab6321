/*
 * Message handler for id -4 that carries no request or response payload. When a message arrives it
 * defers a scene check through UpdateManager. In a battle scene it sets the static IsInBattle
 * flag; in any other scene it shows a localized error popup.
 */
using Mineria.GUI;
using Mineria.Network;
using SH.Scene;

public sealed class SceneReadyHandler: IMessageHandler {
	/// <summary>
	/// Set to true only in HandleResponse; this class never resets it.
	/// </summary>
	public static bool IsInBattle;

	public SceneReadyHandler() : base() {
	}

	#region IMessageHandler implementation
	public int RequestId {
		get {
			return -4;
		}
	}

	public string Endpoint {
		get {
			return GetType().Name;
		}
	}

	public object Response {
		get {
			return null;
		}
		set {
		}
	}

	public object Request {
		get {
			return null;
		}
	}

	public System.Type RequestType {
		get {
			return typeof( Mineria.Network.BaseRequest );
		}
	}

	public System.Type ResponseType {
		get {
			return typeof( BaseResponse );
		}
	}

	public bool IsSynchronous {
		get { return false; }
	}

	public void HandleResponse(Message message) {
		// The scene check runs later through UpdateManager, not on the caller's stack.
		Mineria.Utils.UpdateManager.BeginInvoke(() => {
			if( SceneManager.CurrentScene is BattleScene ) {
				IsInBattle = true;
			} else {
				ShowErrorMessage();
			}
		} );
	}
	#endregion

	public static void ShowErrorMessage() {
		ErrorPopup.Show( Localization.Get( StringTable.Get2( 1990667836 ) ), Localization.Get( StringTable.Get2( 1990676928 ) ), false );
	}
}
