using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// Store prices by product id, filled from the store's inventory answer. Each added product
/// raises PropertyChanged under its id, batched between BeginUpdate and EndUpdate.
/// </summary>
public sealed class LocalizedProductStore : ObservableEntity
{
    private static LocalizedProductStore instance;
    private readonly Dictionary<string, LocalizedProductText> products = new Dictionary<string, LocalizedProductText>();

    public static LocalizedProductStore GetInstance()
    {
        if (instance == null)
        {
            instance = new LocalizedProductStore();
        }
        return instance;
    }

    public void AddProduct(string productId, string currencyCode, string amount, string price)
    {
        products[productId] = new LocalizedProductText { ProductId = productId, Amount = amount, Price = price };
        _NotifyPropertyChanged(productId);
    }

    /// <summary>
    /// Null for a product the store has not listed.
    /// </summary>
    public LocalizedProductText GetProduct(string productId)
    {
        LocalizedProductText text;
        products.TryGetValue(productId, out text);
        return text;
    }
}
