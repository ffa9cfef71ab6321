/// <summary>
/// A store product as the store shows it: the price text in the player's currency.
/// </summary>
public class LocalizedProductText
{
    public string ProductId;
    public string Amount;
    public string Price;
}
