/// <summary>
/// Pairs an inventory item with a name formatter as a plain holder.
/// </summary>
public sealed class AccountBundle
{
	public InventoryItem account;
	public NameFormatter config;
}
