using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// The store's products as the billing service reports them: currency, price and the price text
/// to show, by product id. Filled between BeginUpdate and EndUpdate, so listeners hear one change.
/// </summary>
public sealed class ProductCatalog : ObservableEntity
{
    private static ProductCatalog s_instance;

    private readonly Dictionary<string, string[]> _products = new Dictionary<string, string[]>();

    public static ProductCatalog GetInstance()
    {
        if (s_instance == null)
            s_instance = new ProductCatalog();
        return s_instance;
    }

    public void AddProduct(string productId, string currency, string price, string displayPrice)
    {
        _products[productId] = new string[] { currency, price, displayPrice };
        _NotifyPropertyChanged("Products");
    }
}
