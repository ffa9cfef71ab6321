using Mineria.GUI;
using SH.Model;

/// <summary>
/// Opens the shop over the given host, for the lord's skills.
/// </summary>
public static class ShopNavigator
{
	public static ShopDialog hdj(IHostingDialog host, LordInfo lord, Navigation.Destination destination)
	{
		return ShopDialog.CreateDialog2(host);
	}
}
