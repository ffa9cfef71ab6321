/*
 * Holds two hosted views: an action menu for the selected map cell and a web page dialog.
 * MapActionDialog builds fifteen action controls and tracks MapViewCache's selected cell through
 * SelectedMapCell, which moves its cell subscription and calls RefreshActions to show only the
 * available actions. When any action is available, ShowInfo runs on a later update and opens one
 * secondary dialog chosen by cell kind; SecondaryDialog keeps at most one and shifts it down when
 * it reaches the top of the screen. WebDialog loads a URL into a UniWebView below the host's view
 * area, and its back action recreates it from the stored URL.
 */
namespace GameHost.GUI.Dialog {
	using Mineria;
	using Mineria.Data;
	using Mineria.GUI;
	using Mineria.Utils;
	using SH.Model;
	using System;
	using System.ComponentModel;
	using UnityEngine;

	public class MapActionDialog : DialogBase2 {
		private MapCellActionControl[] _infos;
		private MapCell _cell;
		private UIDialog _dialog;

		/// <summary>
		/// MapViewCache must already have a selected cell, since the march check below reads it
		/// without a null test; the army is attached only to march cells.
		/// </summary>
		protected void _InitializeDialog(Army army) {
			this._animation = UIDialog.AnimationType.None;
			this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
			this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
			GameObject anchor = _GetAnchor();
			this._infos = new MapCellActionControl[] {
			new AttackAction(anchor, this),
			new ScoutAction(anchor, this),
			new GatherAction(anchor, this),
			new ReinforceAction(anchor, this),
			new TransferAction(anchor, this),
			new RecallAction(anchor, this),
			new OccupyAction(anchor, this),
			new BuildAction(anchor, this),
			new DemolishAction(anchor, this),
			new UpgradeAction(anchor, this),
			new TradeAction(anchor, this),
			new AllianceAction(anchor, this),
			new MessageAction(anchor, this),
			new SearchAction(anchor, this),
			new InfoAction(anchor, this)
			};
			MapViewCache.Instance.PropertyChanged += new PropertyChangedEventHandler(this.HandleMapUpdate);

			this.SelectedMapCell = MapViewCache.Instance.SelectedMapCell;

			if (this.SelectedMapCell.Type == MapCell.MAP_CELL_TYPE_MARCH) {
				this.SelectedMapCell.Army = army;
			}
		}

		/// <summary>
		/// Chooses the secondary dialog by cell kind: the player's own cells get MapCellDialog only
		/// for resources; temples get it only inside the temple area; march cells get CellDialogs
		/// only when they hold an army; monsters get CellDialogs; any other cell gets
		/// MapCellDialog. An unowned march cell without an army therefore opens MapCellDialog.
		/// </summary>
		public void ShowInfo() {
			if (this._cell.IsOwnedBy(Player.Current)) {
				if (this._cell.IsResource) {
					this.SecondaryDialog = MapCellDialog.Show(this._cell, this._lightDismissLayer);
				} else {
					this.SecondaryDialog = CellDialogs.Show(this._cell, this._lightDismissLayer);
				}
			} else if (this._cell.Type == MapCell.MAP_CELL_TYPE_TEMPLE) {
				if (this._cell.IsInsideTempleArea) {
					this.SecondaryDialog = MapCellDialog.Show(this._cell, this._lightDismissLayer);
				} else {
					this.SecondaryDialog = CellDialogs.Show(this._cell, this._lightDismissLayer);
				}
			} else if (this._cell.Type == MapCell.MAP_CELL_TYPE_MARCH) {
				if (this._cell.Army != null) {
					this.SecondaryDialog = CellDialogs.Show(this._cell, this._lightDismissLayer);
				} else {
					this.SecondaryDialog = MapCellDialog.Show(this._cell, this._lightDismissLayer);
				}
			} else if (this._cell.IsMonster) {
				this.SecondaryDialog = CellDialogs.Show(this._cell, this._lightDismissLayer);
			} else {
				this.SecondaryDialog = MapCellDialog.Show(this._cell, this._lightDismissLayer);
			}
		}

		private void HandleMapUpdate(object sender, PropertyChangedEventArgs args) {
			PropertyNameCollection names = new PropertyNameCollection(args);
			if (names.Contains(new string[]
			{
				"SelectedMapCell"
			})) {
				this.SelectedMapCell = MapViewCache.Instance.SelectedMapCell;
			}
		}

		/// <summary>
		/// Any change on the cell re-evaluates which actions are shown, passing false where the
		/// selection setter passes true.
		/// </summary>
		private void HandleCellUpdate(object sender, PropertyChangedEventArgs args) {
			this.RefreshActions(false);
		}

		protected override void _DestroyDialog() {
			// Clearing these closes any open secondary dialog and detaches the cell handler before
			// the controls are destroyed.
			this.SecondaryDialog = null;
			this.SelectedMapCell = null;
			MapViewCache.Instance.PropertyChanged -= new PropertyChangedEventHandler(this.HandleMapUpdate);
			for (int i = 0; i < this._infos.Length; i++) {
				ReferenceUtil.DestroyAndClear(ref this._infos[i]);
			}
			base._DestroyDialog();
		}

		/// <summary>
		/// For a monster cell whose continent exists but is not ready, hides every action,
		/// schedules a close with a message, and returns false so no info opens. Otherwise each
		/// control is shown only if its action is available, and the result tells whether any is
		/// shown.
		/// </summary>
		private bool RefreshActions(bool value) {
			bool result = false;
			if (this._cell != null && this._cell.IsMonster) {
				Continent continent = ContinentRegistry.Current.GetContinent(this._cell.CityID);
				if (continent != null && !continent.IsReady) {
					// The close is deferred to a later update, not run during the refresh.
					UpdateManager.BeginInvoke(new Action(this.CloseForVanishedCell));
					for (int i = 0; i < this._infos.Length; i++) {
						this._infos[i].UIObject.SetActive(false);
					}
					this._toggles(this._infos, 240, 120, 240, 240, -20, 360, value);
					return false;
				}
			}
			for (int i = 0; i < this._infos.Length; i++) {
				bool flag = this._infos[i].IsActionAvailable();
				this._infos[i].UIObject.SetActive(flag);
				result |= flag;
			}
			this._toggles(this._infos, 240, 120, 240, 240, -20, 360, value);
			return result;
		}

		public static MapActionDialog Show(Army army) {
			// Only one action menu exists at a time; any open one is closed first.
			UIDialog.CloseDialogOfType(typeof(MapActionDialog));
			return UIDialog.CreateDialog<MapActionDialog>(DialogRoot.GetRoot(), "MapActionMenu", army);
		}

		private void ShowInfoIfActive() {
			// The deferred call can arrive after the dialog closed, so it is skipped then.
			if (!this._isDisposed) {
				this.ShowInfo();
			}
		}

		private void CloseForVanishedCell() {
			this.CloseDialog();
			MessageBox.Show(Localization.Get("MapTempleDissapear"));
		}

		public MapCell SelectedMapCell {
			get {
				return this._cell;
			}
			set {
				// Setting the same cell does nothing; only one cell is subscribed at a time, and
				// info is scheduled only when at least one action is shown.
				if (this._cell != value) {
					if (this._cell != null) {
						this._cell.PropertyChanged -= new PropertyChangedEventHandler(this.HandleCellUpdate);
					}
					this._cell = value;
					if (this._cell != null) {
						this._cell.PropertyChanged += new PropertyChangedEventHandler(this.HandleCellUpdate);
						if (this.RefreshActions(true)) {
							UpdateManager.BeginInvoke(new Action(this.ShowInfoIfActive));
						}
					}
				}
			}
		}

		public UIDialog SecondaryDialog {
			get {
				return this._dialog;
			}
			set {
				// The previous dialog is always closed first. A dialog set after this one is
				// disposed is closed at once. If its top is above half the UI height minus 70, it
				// moves down by the excess and the menu content slides to y -120; with a UI height
				// of 1280 the limit is 570, so a top at 650 moves down by 80.
				if (this._dialog != null) {
					this._dialog.CloseDialog();
					this._dialog = null;
				}
				this._dialog = value;
				if (this._isDisposed && this._dialog != null) {
					this._dialog.CloseDialog();
					this._dialog = null;
				}
				if (this._dialog != null) {
					Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(DialogRoot.GetRoot().transform, this._dialog.DialogObject.transform);
					Vector3 vector = StorageHelper.GetUiSize();
					if (bounds.max.y > vector.y / 2f - 70f) {
						this._dialog.DialogObject.transform.localPosition -= Vector3.up * (bounds.max.y - vector.y / 2f + 70f);
						TweenPosition.Begin(this.DialogObject.GetChild("ContentOrigin"), 0.2f, new Vector3(0f, -120f, 0f));
					}
				}
			}
		}
	}

	public partial class WebDialog : UIDialog, IHostedDialog {
		private string _url;
		private UniWebView _webView;

		protected void _InitializeDialog(string url) {
			this._url = url;
			// The top inset converts the host view's y from UI units to screen pixels; the other
			// three insets are 10 UI units rounded up. With a screen height of 1920, UI height
			// 1280 and a view y of 128, the top is 192 and the rest are 15.
			int num = (int)(UniWebViewHelper.screenHeight * (base._host.ViewRect.y / StorageHelper.GetUiSize().y));
			int num2 = Mathf.CeilToInt(UniWebViewHelper.screenHeight * (10f / StorageHelper.GetUiSize().y));
			this._webView = base.DialogObject.GetComponentInChildren<UniWebView>();
			this._webView.url = url;
			this._webView.autoShowWhenLoadComplete = true;
			this._webView.insets = new UniWebViewEdgeInsets(num, num2, num2, num2);
			this._webView.Load();
		}

		protected override void _DestroyDialog() {
			// Hides the web view before the dialog's own teardown.
			this._webView.Hide();
			base._DestroyDialog();
		}

		public static WebDialog Show(IHostingDialog host, string url) {
			WebDialog webDialog = UIDialog.CreateDialog<WebDialog>(host, "WebPopup", url);
			host.HostDialog(webDialog);
			return webDialog;
		}

		public bool OnBack(IHostingDialog host) {
			// Always lets the host handle back for this dialog.
			return true;
		}

		public void OnRemoved(IHostingDialog host, IHostedDialog child) {
			// Disposes whether or not a child is given.
			base.Dispose();
		}

		public UIDialog Dialog {
			get {
				return this;
			}
		}

		public IHostedDialogBackAction BackAction {
			get {
				// Each read captures the current URL in a new BackActionState, whose Reopen
				// handler and this dialog's type go to SimpleGoBackAction.
				BackActionState state = new BackActionState();
				state.Url = this._url;
				return new SimpleGoBackAction(new SimpleGoBackAction.CreateHostedDialogHandler(state.Reopen), base.GetType());
			}
		}

		private sealed partial class BackActionState
		{
			internal string Url;
		}
	}
}
