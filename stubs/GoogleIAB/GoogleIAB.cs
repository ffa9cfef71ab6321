// Stands in for the Google Play in-app billing plug-in. Nothing is ever paid for: init reports
// billing supported, an inventory query finds no products and no purchases, every purchase fails
// and there is nothing to consume. Only a test calling GoogleIABManager.RaisePurchaseSucceeded
// makes a purchase succeed.
public static class GoogleIAB
{
    public static void init(string publicKey)
    {
        GoogleIABManager.OnBillingSupported();
    }

    public static void queryInventory(string[] skus)
    {
        GoogleIABManager.OnInventory();
    }

    public static void purchaseProduct(string sku, string developerPayload)
    {
        GoogleIABManager.OnPurchaseFailed(sku);
    }

    public static void consumeProduct(string sku)
    {
        GoogleIABManager.OnConsumeFailed(sku);
    }
}

public sealed class GooglePurchase
{
    public string productId;
    public string orderId;
    public string signature;
}

public sealed class GoogleSkuInfo
{
    public string productId;
    public string price;
    public string priceCurrencyCode;
}
