// Stands in for the Google Play in-app billing plug-in's event hub (see GoogleIAB).
using System;
using System.Collections.Generic;

// The plug-in raises these only on a device; the stand-in never does.
#pragma warning disable CS0067

public static class GoogleIABManager
{
    // Billing-unavailable response code: the purchase was not paid.
    private const int BillingUnavailable = 3;

    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void OnBillingSupported()
    {
        billingSupportedEvent?.Invoke();
    }

    internal static void OnInventory()
    {
        queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
    }

    internal static void OnPurchaseFailed(string sku)
    {
        purchaseFailedEvent?.Invoke("billing unavailable: " + sku, BillingUnavailable);
    }

    internal static void OnConsumeFailed(string sku)
    {
        consumePurchaseFailedEvent?.Invoke("not owned: " + sku);
    }

    // For tests only: nothing in the game or this stand-in calls it.
    public static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        purchaseSucceededEvent?.Invoke(purchase);
    }
}
