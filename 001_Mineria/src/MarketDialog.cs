/*
 * Runs a grid shop of the resource catalog's packages, plus a small request type. ShopDialog
 * builds one panel for each unexpired package of category 0, and it listens to the billing service
 * for store prices and for purchase start and finish, which toggle the host's loading state. On
 * each update tick it compares the catalog version recorded at the last build and rebuilds
 * everything when the catalog has changed. Otherwise it drops expired time-limited panels and
 * refreshes the timers of the rest. BoostDialog is a GuildJoinRequest/GuildResponse request with
 * id 902 that does not show errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class ShopDialog : GridDialogBase, IUpdatable
{
	private int							_catalogVersion;
	private GameObject					_itemParent;
	private ErrorMessageHandler			_purchaseMessages;

	public ShopDialog()
	{
	}

	/// <summary>
	/// Each read returns a new action that, on going back, recreates the shop through
	/// _CreateHostedDialog.
	/// </summary>
	public override Mineria.GUI.IHostedDialogBackAction BackAction
	{
		get { return (new Mineria.GUI.SimpleGoBackAction(new Mineria.GUI.SimpleGoBackAction.CreateHostedDialogHandler(_CreateHostedDialog), GetType())); }
	}

	/// <summary>
	/// Ends the loading state that BuildControls set, once the newer catalog is built; a disposed
	/// dialog is left alone.
	/// </summary>
	private void _Reload()
	{
		if (IsDisposed == false)
		{
			_BuildItems();
			_host.IsLoading					= false;
			_host.Dialog.AdjustPanelDepth(DialogObject);
			RequestRelayout();
		}
	}

	/// <summary>
	/// Replaces each panel's header with the store's localized price when the store knows its
	/// TitleKey; panels without a match keep the catalog price. Every control is cast to
	/// ItemListPanel.
	/// </summary>
	private void _UpdateLocalizedPrices()
	{
		foreach (Mineria.GUI.UIControl control in Controls)
		{
			ItemListPanel			panel	= (ItemListPanel)control;
			LocalizedProductText	text	= LocalizedProductStore.GetInstance().GetProduct(panel.TitleKey);
			if (text != null)
			{
				panel.HeaderLabel().text	= text.Price;
			}
		}
	}

	/// <summary>
	/// Asks the billing service about each product id once and skips null or empty ids, so packages
	/// that share an id add one entry.
	/// </summary>
	private void _QueryInventory(ItemPackage[] o_packages)
	{
		List<string>	productIds	= new List<string>();
		for (int i = 0; i < o_packages.Length; i++)
		{
			ItemPackage	package		= o_packages[i];
			if (string.IsNullOrEmpty(package.ProductId) == false && productIds.Contains(package.ProductId) == false)
			{
				productIds.Add(package.ProductId);
			}
		}
		BillingService.GetInstance().QueryInventory(productIds.ToArray());
	}

	private void _OnPurchaseStarted()
	{
		Host.IsLoading		= true;
	}

	private void _OnPurchaseFinished(BillingService.PurchaseResult o_result)
	{
		Host.IsLoading		= false;
	}

	/// <summary>
	/// Disposes every panel and then records the catalog version before building; OnUpdate compares
	/// against this version.
	/// </summary>
	private void _BuildItems()
	{
		foreach (Mineria.GUI.UIControl control in Controls)
		{
			control.Dispose();
		}
		Controls.Clear();

		_catalogVersion		= ResourceCatalog.Current.Version;
		ResourceCatalog.Current.Prepare();
		ResourceCatalog.Current.Validate();

		for (int i = 0; i < ResourceCatalog.Current.Packages.Length; i++)
		{
			ShopEntry	entry	= new ShopEntry();
			entry.product		= ResourceCatalog.Current.Packages[i];
			if (entry.product.Category == 0 && entry.product.IsExpired == false)
			{
				ItemListPanel	panel	= new ItemListPanel(_itemParent, entry.product);
				panel.SetText(entry.product.Name);
				panel.SetPrefab(entry.product.PrefabName);
				panel.HeaderLabel().text	= entry.product.IAPPrice;
				panel.UIObject.GetEventListener().onClick	= new UIEventListener.VoidDelegate(entry.OnClick);
				if (entry.product.Category == 0)
				{
					panel.HeaderSprite().gameObject.SetActive(false);
					panel.SetFooterVisible(true);
					panel.FooterLabel().text	= entry.product.Amount.ToString(StringTable.Get2(1990700658));
					panel.TitleKey				= entry.product.ProductId;
				}
				Controls.Add(panel);
			}
		}

		Controls.Sort(_CompareItems);
	}

	protected override void BuildControls(GameObject o_parent, object o_data)
	{
		CellSize			= new Vector2(576f, 576f);
		ArrangeVertically	= true;
		ExtraFlag			= true;
		ShowCityStats		= true;
		Layout				= GridDialogBase.LayoutMode.Grid;
		_itemParent			= o_parent;
		SetTitle(Localization.Get(StringTable.Get2(1990660619)));

		BillingService.GetInstance().AddSimpleListener(new BillingService.SimpleListener(_UpdateLocalizedPrices));
		BillingService.GetInstance().AddNotifyListener(new Action(_OnPurchaseStarted));
		BillingService.GetInstance().AddPurchaseListener(new BillingService.PurchaseListener(_OnPurchaseFinished));
		// Shows each purchase's result (and has a paid one's receipt checked) while the shop is open.
		_purchaseMessages	= new ErrorMessageHandler();
		_QueryInventory(ResourceCatalog.Current.Packages);

		// When a sale or sync is pending, loading is shown and a sync is started. The items below
		// are built from the current catalog and rebuilt by OnUpdate once the version changes. If
		// a sync is still required after the call, LastSyncTime is cleared.
		if (ResourceCatalog.Current.IsNewSaleAvailable || ResourceCatalog.Current.IsSyncRequired)
		{
			_host.IsLoading		= true;
			ResourceCatalog.Current.Sync();
			if (ResourceCatalog.Current.IsSyncRequired)
			{
				ResourceCatalog.Current.LastSyncTime	= null;
			}
		}

		_BuildItems();
		_host.Dialog.AdjustPanelDepth(DialogObject);
		Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
	}

	/// <summary>
	/// A version change rebuilds everything and ends this tick.
	/// </summary>
	public void OnUpdate()
	{
		if (ResourceCatalog.Current != null && ResourceCatalog.Current.Version != _catalogVersion)
		{
			_Reload();
			return;
		}

		bool	removed		= false;
		int		index		= 0;
		// After a removal the index is not advanced, because the next panel has moved into this
		// slot. A relayout runs once after the whole pass.
		while (index < Controls.Count)
		{
			ItemListPanel	panel	= Controls[index] as ItemListPanel;
			if (panel != null && panel.GetModel().IsTimeLimit)
			{
				if (panel.GetModel().IsExpired)
				{
					Controls.RemoveAt(index);
					ReferenceUtil.DestroyAndClear(ref panel);
					removed		= true;
					continue;
				}
				panel.RefreshTimer();
			}
			index++;
		}

		if (removed)
		{
			RequestRelayout();
		}
	}

	public static ShopDialog OpenBlueDialog()
	{
		GameHost.GUI.Dialog.FullScreenDialog	host	= GameHost.GUI.Dialog.FullScreenDialog.ShowBlue();
		ShopDialog						dlg		= Mineria.GUI.UIDialog.CreateDialog<ShopDialog>(host, StringTable.Get2(1990661337), null);
		host.HostDialog(dlg);
		return (dlg);
	}

	public static ShopDialog CreateDialog2(Mineria.GUI.IHostingDialog o_hosting)
	{
		ShopDialog		dlg		= Mineria.GUI.UIDialog.CreateDialog<ShopDialog>(o_hosting, StringTable.Get2(1990661337), null);
		o_hosting.HostDialog(dlg);
		return (dlg);
	}

	/// <summary>
	/// Removing the listeners and the update callback stops calls into a destroyed dialog. The
	/// loading flag is cleared so the host is not left loading.
	/// </summary>
	protected override void _DestroyDialog()
	{
		BillingService.GetInstance().RemoveSimpleListener(new BillingService.SimpleListener(_UpdateLocalizedPrices));
		BillingService.GetInstance().RemoveNotifyListener(new Action(_OnPurchaseStarted));
		BillingService.GetInstance().RemovePurchaseListener(new BillingService.PurchaseListener(_OnPurchaseFinished));
		ReferenceUtil.DestroyAndClear(ref _purchaseMessages);
		Host.IsLoading		= false;
		Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateInterval.Normal);
		base._DestroyDialog();
	}

	private static Mineria.GUI.IHostedDialog _CreateHostedDialog(Mineria.GUI.IHostingDialog o_hosting, Mineria.GUI.IHostedDialog o_hosted)
	{
		return (Mineria.GUI.UIDialog.CreateDialog<ShopDialog>(o_hosting, StringTable.Get2(1990661337), null));
	}

	/// <summary>
	/// Orders by SortOrder, then by Id: (2, 5), (1, 9), (1, 3) become (1, 3), (1, 9), (2, 5).
	/// </summary>
	private static int _CompareItems(Mineria.GUI.UIControl o_left, Mineria.GUI.UIControl o_right)
	{
		ItemListPanel	left	= o_left as ItemListPanel;
		ItemListPanel	right	= o_right as ItemListPanel;
		if (left.GetModel().SortOrder != right.GetModel().SortOrder)
		{
			return (left.GetModel().SortOrder.CompareTo(right.GetModel().SortOrder));
		}
		return (left.GetModel().Id.CompareTo(right.GetModel().Id));
	}

	private sealed partial class ShopEntry
	{
		internal ItemPackage		product;
	}
}

public sealed class BoostDialog : RequestBase<GuildJoinRequest, GuildResponse>
{
	public BoostDialog() : base(902, StringTable.Get2(1990688558)) { SetShowErrors(false); }
}
