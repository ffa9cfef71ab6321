using Xunit;

public class BillingTests
{
    [Fact]
    public void PurchaseFailsUnlessATestRaisesSuccess()
    {
        BillingService billing = BillingService.GetInstance();
        try
        {
            BillingService.PurchaseResult result = null;
            bool inventoryLoaded = false;
            billing.AddPurchaseListener(r => result = r);
            billing.AddSimpleListener(() => inventoryLoaded = true);
            billing.QueryInventory(new string[] { "gems_1" });
            Assert.False(inventoryLoaded);

            Assert.True(billing.SaveAndNotify("gems_1", 1, "payload"));
            Assert.NotNull(result);
            Assert.False(result.IsSuccess);
            Assert.Null(result.ProductId);
            Assert.Contains("gems_1", result.Message);

            GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase { productId = "gems_1", orderId = "o1", signature = "s" });
            Assert.Equal("gems_1", result.ProductId);
            Assert.Equal("o1", result.OrderId);
            Assert.Equal("o1", fastJSON.JSON.FromJson<GooglePurchase>(result.JsonData).orderId);
        }
        finally
        {
            BillingService.DestroyInstance();
        }
    }
}
