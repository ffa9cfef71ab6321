namespace GameHost.GUI.Dialog {
	using System.Collections.Generic;
	using Mineria.GUI;
	using UnityEngine;

	/// <summary>
	/// Full-screen frame with a title bar that hosts one dialog at a time. Hosting a new dialog
	/// keeps the shown one's back action; back returns to it, and back with no history closes the
	/// frame.
	/// </summary>
	public sealed class FullScreenDialog : UIDialog, IHostingDialog {
		private IHostedDialog _current;
		private Stack<IHostedDialogBackAction> _history = new Stack<IHostedDialogBackAction>();
		private UILabel _title;
		private GameObject _loading;

		public FullScreenDialog() {}

		public string Title {
			get { return _title.text; }
			set { _title.text = value; }
		}

		public Color TitleColor {
			get { return _title.color; }
			set { _title.color = value; }
		}

		public bool IsLoading {
			get { return _loading != null && _loading.activeSelf; }
			set { if (_loading != null) _loading.SetActive(value); }
		}

		/// <summary>
		/// The content area, centred on the frame.
		/// </summary>
		public Rect ViewRect {
			get {
				UIWidget content = DialogObject.FindChildComponentByName<UIWidget>("Content");
				Vector2 size = (content != null) ? new Vector2(content.width, content.height) : StorageHelper.GetUiSize();
				return new Rect(size.x / -2f, size.y / -2f, size.x, size.y);
			}
		}

		public UIDialog Dialog {
			get { return this; }
		}

		protected override void _InitializeDialog() {
			_backgroundMode = BackgroundMode.Blocked;
			_fullScreenEffect = FullScreenEffect.Disabled;
			_title = this.GetChildComponent<UILabel>("Title");
			_loading = this.GetChildObject("Loading");
			IsLoading = false;
			GameObject back = this.GetChildObject("Back");
			if (back != null) {
				back.GetEventListener().onClick = delegate(GameObject go) { _OnBackButtonPressed(); };
			}
			GameObject close = this.GetChildObject("Close");
			if (close != null) {
				close.GetEventListener().onClick = delegate(GameObject go) { CloseDialog(); };
			}
		}

		public void HostDialog(IHostedDialog dialog) {
			if (_current != null) {
				_history.Push(_current.BackAction);
				_current.OnRemoved(this, dialog);
			}
			_current = dialog;
		}

		/// <summary>
		/// The hosted dialog may keep the press for itself by returning false from OnBack.
		/// </summary>
		protected override bool _OnBackButtonPressed() {
			if (_current == null || _current.OnBack(this)) {
				_GoBack();
			}
			return true;
		}

		public void CloseHostedDialog(IHostedDialog dialog) {
			if (dialog == _current) {
				_GoBack();
			} else {
				dialog.Dialog.Dispose();
			}
		}

		public void CloseHostedDialogOfType(System.Type childType) {
			List<IHostedDialogBackAction> kept = new List<IHostedDialogBackAction>();
			while (_history.Count > 0) {
				IHostedDialogBackAction action = _history.Pop();
				if (action.DialogType == childType) {
					action.Dispose();
				} else {
					kept.Insert(0, action);
				}
			}
			for (int i = 0; i < kept.Count; i++) {
				_history.Push(kept[i]);
			}
			if (_current != null && childType.IsAssignableFrom(_current.GetType())) {
				_GoBack();
			}
		}

		private void _GoBack() {
			if (_history.Count == 0) {
				CloseDialog();
				return;
			}
			IHostedDialog previous = _current;
			IHostedDialogBackAction action = _history.Pop();
			_current = null;
			if (previous != null) {
				previous.OnRemoved(this, null);
			}
			_current = action.GoBack(this, previous);
			// An action that is the dialog itself lives on as the shown dialog.
			if (!ReferenceEquals(action, _current)) {
				action.Dispose();
			}
		}

		protected override void _DestroyDialog() {
			if (_current != null) {
				IHostedDialog current = _current;
				_current = null;
				current.OnRemoved(this, null);
			}
			while (_history.Count > 0) {
				_history.Pop().Dispose();
			}
			base._DestroyDialog();
		}

		public static FullScreenDialog ShowRed() {
			return CreateDialog<FullScreenDialog>(DialogRoot.kiu(), "Dialogs/FullScreenRed");
		}

		public static FullScreenDialog ShowBlue() {
			return CreateDialog<FullScreenDialog>(DialogRoot.kiu(), "Dialogs/FullScreenBlue");
		}
	}
}
