using System;
using Mineria.GUI;
using SH.Model;
using Mineria.Data;
using UnityEngine;

// Handlers of the city, shop and troop dialogs' per-button contexts.

public sealed partial class StructureDialog
{
	private sealed partial class RepairRowContext
	{
		internal void OnRepairClick(GameObject go)
		{
			if (dialog.m_mode == DialogMode.RepairAll)
			{
				dialog.m_city.BatchReset(Player.Current);
			}
			else
			{
				dialog.m_city.TryRepairBuilding(Player.Current, dialog.m_building);
			}
			dialog.CloseDialog();
		}

		/// <summary>
		/// The shown gem cost is confirmed first, then the repair is finished with gems.
		/// </summary>
		internal void OnInstantRepairClick(GameObject go)
		{
			ConfirmDialog2.Show(RepairCost).AddDismissListener(delegate()
			{
				if (dialog.m_mode == DialogMode.RepairAll)
				{
					dialog.m_city.SpeedUpBatchReset(Player.Current);
				}
				else
				{
					dialog.m_city.TrySpeedUpBuilding(Player.Current, dialog.m_building);
				}
				dialog.CloseDialog();
			});
		}
	}

	private sealed partial class UpgradeRowContext
	{
		internal void OnUpgradeClick(GameObject go)
		{
			dialog.m_city.TryUpgradeBuilding(Player.Current, dialog.m_building);
			dialog.CloseDialog();
		}

		internal void OnInstantUpgradeClick(GameObject go)
		{
			ConfirmDialog2.Show(UpgradeCost).AddDismissListener(delegate()
			{
				dialog.m_building.StartUpgrade(Player.Current, ServerClock.Now());
				dialog.CloseDialog();
			});
		}
	}
}

public sealed partial class SymbolPickerDialog
{
	private sealed partial class ShapeItemContext
	{
		internal void OnShapeClicked(GameObject go)
		{
			owner.current.ShapeIndex = index;
			owner.UpdateCursors();
		}
	}

	private sealed partial class SymbolItemContext
	{
		internal void OnSymbolClicked(GameObject go)
		{
			owner.current.SymbolIndex = symbolIndex;
			owner.UpdateCursors();
		}
	}

	private sealed partial class ColorItemContext
	{
		internal void OnColorClicked(GameObject go)
		{
			owner.current.ColorIndex = colorIndex;
			owner.UpdateCursors();
		}
	}
}

public sealed partial class TechnologyDialog
{
	private sealed partial class TechButtonHandler
	{
		internal void _ItemClicked(GameObject go)
		{
			Owner.SelectTech(Button);
		}

		/// <summary>
		/// Selects the tech and tells which troop it raises.
		/// </summary>
		internal void _TroopItemClicked(GameObject go)
		{
			Owner.SelectTech(Button);
			TroopDetailOpener.Open((Button.GetResearch().Info ?? Button.GetResearch().NextLevelInfo).TargetTroopInfo);
		}

		internal void _FlameItemClicked(GameObject go)
		{
			Owner.SelectTech(Button);
		}
	}
}

public sealed partial class TroopTrainingDialog
{
	private sealed partial class SliderContext
	{
		/// <summary>
		/// A positive change queues that many more units of the card's troop, a negative one takes
		/// them out of the queue.
		/// </summary>
		internal void HandleCountChanged(long delta)
		{
			Troop troop = new Troop { Type = slot.GetTroopData().TypeId, Amount = Math.Abs(delta) };
			if (delta > 0)
			{
				owner._city.SpyTroop(owner._building, troop);
			}
			else if (delta < 0)
			{
				owner._city.AddTroopToBuilding(owner._building, troop);
			}
		}

		internal void HandleClosed(UIDialog dialog)
		{
			if (owner._countDialog == dialog)
			{
				owner._countDialog = null;
			}
		}
	}
}

public sealed partial class TroopTransferDialog
{
	private sealed partial class SliderContext
	{
		/// <summary>
		/// Moves delta units of the slot's troop from the city into the army, or back when negative.
		/// </summary>
		internal void guw(long delta)
		{
			if (delta > 0)
			{
				Troop.AddTroop(dialog.armyTroopList, new Troop { Type = slot.gal().Type, Amount = delta });
			}
			else
			{
				Troop.RemoveTroop(dialog.armyTroopList, new Troop { Type = slot.gal().Type, Amount = -delta }, false);
			}
			slot.gal().Amount -= delta;
		}

		internal void guw(UIDialog closed)
		{
			if (dialog.countDialog == closed)
			{
				dialog.countDialog = null;
			}
		}
	}
}

public sealed partial class DescriptionDialog
{
	private sealed partial class DialogContext
	{
		internal void gxh()
		{
			dialog.describeLabel.text = dialog.descriptionInput.value;
		}

		/// <summary>
		/// Keeps the typed text as the message's description and sends the message update.
		/// </summary>
		internal void gxh(GameObject go)
		{
			target.Description = dialog.descriptionInput.value;
			ProfileRequest request = new ProfileRequest();
			request.Profile = target;
			new MessageHandler1002().Send(request);
			dialog.CloseDialog();
		}
	}
}

public sealed partial class ShopDialog
{
	/// <summary>
	/// Starts the store purchase of a package. The package's index in the catalog is stored so the
	/// receipt can be matched to it when the store answers.
	/// </summary>
	internal static void Purchase(ItemPackage package)
	{
		BillingService.GetInstance().SaveAndNotify(package.ProductId, Array.IndexOf(ResourceCatalog.Current.Packages, package), Player.Current.Id);
	}

	private sealed partial class ShopEntry
	{
		internal void OnClick(GameObject go)
		{
			if (product.IAPItem != null)
			{
				GameHost.GUI.Dialog.ItemPackageDialog.Show(product);
			}
			else
			{
				Purchase(product);
			}
		}
	}
}

namespace GameHost.GUI.Dialog
{
	public partial class ItemPackageDialog
	{
		private sealed partial class PackageDialogState
		{
			internal void OnPurchaseClick(GameObject go)
			{
				ShopDialog.Purchase(package);
			}

			internal void OnShown()
			{
				if (owner._listView != null)
				{
					owner._listView.Reset();
				}
			}
		}
	}
}

public sealed partial class ItemListDialog
{
	public enum ListMode
	{
		Single
	}

	/// <summary>
	/// Lists the bundles' items; a click on one tells the item listeners.
	/// </summary>
	public static ItemListDialog Open(ListMode mode, AccountBundle[] bundles, int lightDismissLayer, Rect region)
	{
		ItemListDialog dialog = Show();
		ObservableList<InventoryItem> items = new ObservableList<InventoryItem>();
		foreach (AccountBundle bundle in bundles)
		{
			items.Add(bundle.account);
		}
		dialog.SetItems(items);
		return dialog;
	}

	public void AddItemListener(Callback<InventoryItem> listener)
	{
		RegisterHandler(delegate(FactionView view)
		{
			foreach (var entry in _views)
			{
				if (entry.Value == view)
				{
					listener(entry.Key);
				}
			}
		});
	}

	private sealed partial class ItemEntryContext
	{
		internal void OnViewClicked(object sender, EventArgs e)
		{
			owner._selectedEvent.Invoke(view);
		}
	}
}

public sealed partial class ItemChoiceDialog
{
	/// <summary>
	/// Uses the picked item, then closes its list.
	/// </summary>
	private void OnPrimaryItemSelected(ItemListDialog list, InventoryItem item)
	{
		InventoryItem.UseItem(Player.Current, item.TypeId);
		SetChildDialog(null);
	}

	private void OnSecondaryItemSelected(ItemListDialog list, InventoryItem item)
	{
		InventoryItem.UseItem(Player.Current, item.TypeId);
		SetChildDialog(null);
	}
}

public sealed partial class ErrorMessageHandler
{
	private sealed partial class ResourceLookup
	{
		/// <summary>
		/// The server took the receipt: the store purchase is consumed and the result shown.
		/// </summary>
		internal void OnSyncResponse(SyncResponse response, Message channel)
		{
			if (response != null && response.Error == null)
			{
				BillingService.GetInstance().ConsumeProduct(errorContext.errorInfo);
				MessageBox.Show(Localization.Get(StringTable.Get2(1990699294)));
			}
			if (errorContext.onFinished != null)
			{
				errorContext.onFinished();
			}
		}
	}
}
