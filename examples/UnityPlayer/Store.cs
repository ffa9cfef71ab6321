using SH.Scene;

namespace UnityPlayer
{
    /// <summary>
    /// The phone store's part: `store <product>` buys the product through the billing plug-in
    /// (its stand-in never takes the payment) and hands the store's result back to the game, as the
    /// store does when it returns to the app: WP8IAPScene.OpenWithProduct.
    /// </summary>
    public static class Store
    {
        [Command("store")]
        static string Buy(string[] words)
        {
            if (words.Length < 1)
                return "store: give a product id";
            BillingService billing = BillingService.GetInstance();
            BillingService.PurchaseResult result = null;
            BillingService.PurchaseListener listener = r => result = r;
            billing.AddPurchaseListener(listener);
            billing.QueryInventory(new[] { words[0] });
            billing.SaveAndNotify(words[0], -1, "");
            billing.RemovePurchaseListener(listener);
            WP8IAPScene.OpenWithProduct(result);
            UnityEngine.UnityHost.Frame();
            return new Commands().Screen();
        }
    }
}
