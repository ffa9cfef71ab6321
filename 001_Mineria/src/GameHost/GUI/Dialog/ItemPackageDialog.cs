/*
 * Shows an item package offer as a panel that blocks input and closes on a tap outside.
 * _InitializeDialog stores the package, UI size and background sprite in a PackageDialogState,
 * fills the name, description, price and distance labels, wires the purchase button to that state,
 * and lists the package's items sorted by CompareItems in a virtualized list. The state's OnShown
 * runs on a later update, and _DestroyDialog destroys the list view and the item list.
 */
namespace GameHost.GUI.Dialog {
	using Mineria;
	using Mineria.Data;
	using Mineria.GUI;
	using Mineria.Utils;
	using System;
	using UnityEngine;

	public partial class ItemPackageDialog : UIDialog {
		private VirtualizedListView _listView;
		private ObservableList<InventoryItem> _data;
		private bool _didShowPurhaseInProgress;

		protected void _InitializeDialog(ItemPackage value) {
			PackageDialogState state = new PackageDialogState();
			state.package = value;
			state.owner = this;
			this._backgroundMode = UIDialog.BackgroundMode.BlockedAndTapToDismiss;
			this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
			state.screenSize = StorageHelper.GetUiSize();
			state.background = DialogObject.GetChild<UISprite>("Package");
			state.background.height = (int)state.screenSize.y;
			state.background.width = 720;
			// Places the dialog past the right screen edge: for a UI width of 1280 the x is 640 +
			// 360 = 1000, half the 720 panel width beyond the edge at 640.
			DialogObject.transform.localPosition = new Vector3((state.screenSize.x / 2f) + (state.background.width / 2), 0f, DialogObject.transform.localPosition.z);
			DialogObject.GetChild<UILabel>(new string[]
			{
				"Package",
				"Name",
				"Label"
			}).text = state.package.Name;
			// Without a description key the description is hidden and the name label is
			// re-anchored to fill the name area, 24 units below its top.
			if (string.IsNullOrEmpty(state.package.DescriptionKey)) {
				DialogObject.GetChild(new string[]
				{
					"Package",
					"Name",
					"Description"
				}).SetActive(false);
				UIWidget child2 = DialogObject.GetChild<UIWidget>(new string[]
				{
					"Package",
					"Name",
					"Label"
				});
				child2.topAnchor.Set(1f, -24f);
				child2.bottomAnchor.Set(0f, 0f);
				child2.ResetAndUpdateAnchors();
			} else {
				DialogObject.GetChild<UILabel>(new string[]
				{
					"Package",
					"Name",
					"Description"
				}).text = state.package.Description;
			}
			DialogObject.GetChild<UILabel>(new string[]
			{
				"Package",
				"Purchase",
				"Price"
			}).text = state.package.IAPPrice;
			DialogObject.GetChild<UILabel>(new string[]
			{
				"Package",
				"Purchase",
				"Distance"
			}).text = state.package.ExpDistance.ToString("#,###");
			state.background.spriteName = state.package.BackgroundSprite;
			UISprite component2 = DialogObject.GetChild<UISprite>(new string[]
			{
				"Package",
				"Name",
				"Icon"
			});
			component2.color = state.package.BackgroundColor;
			DialogObject.GetChild(new string[]
			{
				"Package",
				"Purchase"
			}).GetEventListener().onClick = new UIEventListener.VoidDelegate(state.OnPurchaseClick);
			this._data = new ObservableList<InventoryItem>();
			// A package with no IAPItem shows an empty list.
			if (state.package.IAPItem != null) {
				this._data.AddRange(state.package.IAPItem.Items);
			}
			this._data.Sort(new Comparison<InventoryItem>(ItemPackageDialog.CompareItems));
			UIScrollView child3 = DialogObject.GetChild<UIScrollView>("Scroll View");
			this._listView = child3.GetChild<VirtualizedListView>(new string[]
			{
				"List"
			});
			this._listView.transform.localPosition = new Vector3(0f, (state.screenSize.y / 2f) - 264f, 0f);
			this._listView.Data = this._data;
			this._listView.Factory = new ListItemFactory();
			UpdateManager.BeginInvoke(new Action(state.OnShown));
		}

		protected override void _DestroyDialog() {
			ReferenceUtil.DestroyAndClear(ref this._listView);
			ReferenceUtil.DestroyAndClear(ref this._data);
			base._DestroyDialog();
		}

		public static ItemPackageDialog Show(ItemPackage package) {
			return UIDialog.CreateDialog<ItemPackageDialog>(DialogRoot.GetRoot(), "ItemPackageDialog", package);
		}

		/// <summary>
		/// Orders by Variant, then by TypeId: (1, 7) sorts before (2, 3), and (2, 3) before (2, 5).
		/// </summary>
		private static int CompareItems(InventoryItem first, InventoryItem value) {
			if (first.Variant != value.Variant) {
				return first.Variant.CompareTo(value.Variant);
			}
			return first.TypeId.CompareTo(value.TypeId);
		}

		private sealed partial class PackageDialogState
		{
			internal ItemPackage package;
			internal Vector2 screenSize;
			internal UISprite background;
			internal ItemPackageDialog owner;
		}
	}
}
