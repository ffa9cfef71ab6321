/*
 * Wraps GoogleIAB in-app billing in a lazily created singleton and re-raises its results on three
 * DisposableEvent channels: inventory loaded, purchase result, and a notify event fired just
 * before a purchase starts. The GoogleIABManager static events are hooked, and billing
 * initialised, only on the first QueryInventory call; disposing the service unhooks them. Purchase
 * successes and failures both reach purchase listeners as PurchaseResult objects. Purchases that
 * come back with an inventory query are replayed through the same success handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using Mineria.Data;

public sealed class BillingService : DisposableObject
{
    public delegate void SimpleListener();

    public delegate void PurchaseListener(BillingService.PurchaseResult result);

    /// <summary>
    /// The success path fills JsonData, ProductId, OrderId and Signature, while the failure path
    /// fills Message and IsSuccess; this class does not set Payload.
    /// </summary>
    public sealed class PurchaseResult
    {
        public int ResultCode;

        public string JsonData;

        public string ProductId;

        public string OrderId;

        public string Payload;

        public string Signature;

        public string Message;

        public bool IsSuccess;
    }

    private bool isInitialized;

    /// <summary>
    /// When it is true, SaveAndNotify returns false without storing, notifying or purchasing.
    /// </summary>
    private bool isPurchaseBlocked;

    private DisposableEvent inventoryLoadedEvent = new DisposableEvent();

    private DisposableEvent purchaseEvent = new DisposableEvent();

    private DisposableEvent notifyEvent = new DisposableEvent();

    /// <summary>
    /// Guards both the creation and the destruction of instance.
    /// </summary>
    private static object instanceLock = new object();

    private static BillingService instance = null;

    public BillingService() : base()
    {
    }

    public void AddSimpleListener(SimpleListener a)
    {
        this.inventoryLoadedEvent.Register(a);
    }

    public void RemoveSimpleListener(SimpleListener a)
    {
        this.inventoryLoadedEvent.Unregister(a);
    }

    public void AddPurchaseListener(PurchaseListener a)
    {
        this.purchaseEvent.Register(a);
    }

    public void RemovePurchaseListener(PurchaseListener a)
    {
        this.purchaseEvent.Unregister(a);
    }

    public void AddNotifyListener(Action A_0)
    {
        this.notifyEvent.Register(A_0);
    }

    public void RemoveNotifyListener(Action A_0)
    {
        this.notifyEvent.Unregister(A_0);
    }

    /// <summary>
    /// The outer check skips the lock once an instance exists, and the inner check under the lock
    /// stops two threads from each creating one.
    /// </summary>
    public static BillingService GetInstance()
    {
        if (BillingService.instance == null)
        {
            object obj = BillingService.instanceLock;
            Monitor.Enter(obj);
            try
            {
                if (BillingService.instance == null)
                {
                    BillingService.instance = new BillingService();
                }
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }
        return BillingService.instance;
    }

    /// <summary>
    /// Disposes and clears the instance under the same lock; the next GetInstance builds a new one,
    /// which registers events again on its first inventory query.
    /// </summary>
    public static void DestroyInstance()
    {
        object obj = BillingService.instanceLock;
        Monitor.Enter(obj);
        try
        {
            if (BillingService.instance != null)
            {
                ReferenceUtil.DestroyAndClear(ref BillingService.instance);
            }
        }
        finally
        {
            Monitor.Exit(obj);
        }
    }

    /// <summary>
    /// The handlers must be removed, because static events keep a reference to this instance and
    /// would go on delivering callbacks to it after disposal.
    /// </summary>
    protected override void _DisposeInternal()
    {
        this.inventoryLoadedEvent.Dispose();
        this.purchaseEvent.Dispose();
        this.notifyEvent.Dispose();
        this.UnregisterEvents();
    }

    /// <summary>
    /// When not blocked, stores the int under a PlayerPrefs key, fires the notify listeners, starts
    /// the purchase and returns true. The true result means only that the purchase was started; its
    /// outcome arrives later through the purchase listeners.
    /// </summary>
    public bool SaveAndNotify(string productId, int a, string payload)
    {
        bool result;
        if (result = !this.isPurchaseBlocked)
        {
            PlayerPrefs.SetInt(StringTable.Get2(1990703499), a);
            this.notifyEvent.Invoke();
            this.PurchaseProduct(productId, payload);
        }
        return result;
    }

    /// <summary>
    /// The first call attaches the handlers and initialises billing before the query is sent.
    /// </summary>
    public void QueryInventory(string[] a)
    {
        if (!this.isInitialized)
        {
            this.RegisterEvents();
            this.isInitialized = true;
        }
        this.RequestInventory(a);
    }

    public void ConsumeProduct(PurchaseResult a)
    {
        this.ConsumePurchase(a);
    }

    private void RegisterEvents()
    {
        GoogleIABManager.billingSupportedEvent += new Action(this.OnBillingSupported);
        GoogleIABManager.billingNotSupportedEvent += new Action<string>(this.OnBillingNotSupported);
        GoogleIABManager.queryInventorySucceededEvent += new Action<List<GooglePurchase>, List<GoogleSkuInfo>>(this.OnQueryInventorySucceeded);
        GoogleIABManager.queryInventoryFailedEvent += new Action<string>(this.OnQueryInventoryFailed);
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += new Action<string, string>(this.OnPurchaseAwaitingVerification);
        GoogleIABManager.purchaseSucceededEvent += new Action<GooglePurchase>(this.OnPurchaseSucceeded);
        GoogleIABManager.purchaseFailedEvent += new Action<string, int>(this.OnPurchaseFailed);
        GoogleIABManager.consumePurchaseSucceededEvent += new Action<GooglePurchase>(this.OnConsumeSucceeded);
        GoogleIABManager.consumePurchaseFailedEvent += new Action<string>(this.OnConsumeFailed);
        // Init runs after every handler is attached, so callbacks raised during initialisation
        // already find their handlers.
        GoogleIAB.init(StringTable.Get2(1990703505));
    }

    /// <summary>
    /// Each removal builds a new delegate for the same method and target, and such delegates
    /// compare equal, so the originally added handlers are detached.
    /// </summary>
    private void UnregisterEvents()
    {
        GoogleIABManager.billingSupportedEvent -= new Action(this.OnBillingSupported);
        GoogleIABManager.billingNotSupportedEvent -= new Action<string>(this.OnBillingNotSupported);
        GoogleIABManager.queryInventorySucceededEvent -= new Action<List<GooglePurchase>, List<GoogleSkuInfo>>(this.OnQueryInventorySucceeded);
        GoogleIABManager.queryInventoryFailedEvent -= new Action<string>(this.OnQueryInventoryFailed);
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= new Action<string, string>(this.OnPurchaseAwaitingVerification);
        GoogleIABManager.purchaseSucceededEvent -= new Action<GooglePurchase>(this.OnPurchaseSucceeded);
        GoogleIABManager.purchaseFailedEvent -= new Action<string, int>(this.OnPurchaseFailed);
        GoogleIABManager.consumePurchaseSucceededEvent -= new Action<GooglePurchase>(this.OnConsumeSucceeded);
        GoogleIABManager.consumePurchaseFailedEvent -= new Action<string>(this.OnConsumeFailed);
    }

    private void PurchaseProduct(string productId, string payload)
    {
        GoogleIAB.purchaseProduct(productId, payload);
    }

    /// <summary>
    /// Only ProductId is passed on for consumption.
    /// </summary>
    private void ConsumePurchase(PurchaseResult a)
    {
        GoogleIAB.consumeProduct(a.ProductId);
    }

    private void RequestInventory(string[] a)
    {
        GoogleIAB.queryInventory(a);
    }

    private void OnBillingSupported()
    {
        Debug.Log(StringTable.Get2(1990703136));
    }

    private void OnBillingNotSupported(string error)
    {
        Debug.Log(StringTable.Get2(1990704076) + error);
    }

    /// <summary>
    /// The localized product store is rebuilt between BeginUpdate and EndUpdate, and inventory
    /// listeners fire, only when skus is non-empty; the price is passed for both price arguments.
    /// Owned purchases are replayed even when the SKU list is empty.
    /// </summary>
    private void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (skus.Count != 0)
        {
            LocalizedProductStore.GetInstance().BeginUpdate();
            foreach (GoogleSkuInfo sku in skus)
            {
                LocalizedProductStore.GetInstance().AddProduct(sku.productId, sku.priceCurrencyCode, sku.price, sku.price);
            }
            LocalizedProductStore.GetInstance().EndUpdate();
            this.inventoryLoadedEvent.Invoke();
        }
        foreach (GooglePurchase purchase in purchases)
        {
            this.OnPurchaseSucceeded(purchase);
        }
    }

    private void OnQueryInventoryFailed(string error)
    {
        Debug.LogWarning(StringTable.Get2(1990704109) + error);
    }

    private void OnPurchaseAwaitingVerification(string purchaseData, string signature)
    {
        Debug.Log(StringTable.Get2(1990704015) + purchaseData + StringTable.Get2(1990703951) + signature);
    }

    /// <summary>
    /// The whole purchase is serialized into JsonData alongside the individual fields, and
    /// ResultCode is set to 2.
    /// </summary>
    private void OnPurchaseSucceeded(GooglePurchase purchase)
    {
        string json = fastJSON.JSON.ToJson<GooglePurchase>(purchase);
        PurchaseResult result = new PurchaseResult();
        result.ResultCode = 2;
        result.JsonData = json;
        result.ProductId = purchase.productId;
        result.OrderId = purchase.orderId;
        result.Signature = purchase.signature;
        this.purchaseEvent.Invoke(result);
        Debug.Log(StringTable.Get2(1990703955) + purchase);
    }

    /// <summary>
    /// ResultCode is also set to 2 here, IsSuccess is true only when the response equals 1, and
    /// Message carries the error text.
    /// </summary>
    private void OnPurchaseFailed(string error, int response)
    {
        PurchaseResult result = new PurchaseResult();
        result.ResultCode = 2;
        result.Message = error;
        result.IsSuccess = response == 1;
        this.purchaseEvent.Invoke(result);
        Debug.LogWarning(StringTable.Get2(1990703986) + error);
    }

    private void OnConsumeSucceeded(GooglePurchase purchase)
    {
        Debug.Log(StringTable.Get2(1990703902) + purchase);
    }

    private void OnConsumeFailed(string error)
    {
        Debug.LogWarning(StringTable.Get2(1990703924) + error);
    }
}
