/// <summary>
/// Opens the continent map of a continent.
/// </summary>
public static class ContinentNavigator
{
	public static ContinentDialog gnz(Continent continent)
	{
		return ContinentDialog.Show(continent, null);
	}
}
