/// <summary>
/// One battle side's troop cells: the catalog that side fought with (the current one when the
/// record holds none).
/// </summary>
public sealed class CellProvider : ICellProvider
{
	public CellProvider(GameCatalog catalog, int[] stats)
	{
		this.catalog = catalog;
	}

	public GridCell GetCell(int type, int level)
	{
		return ((this.catalog != null) ? this.catalog : GameCatalog.Current).GetCell(type, level);
	}

	private GameCatalog catalog;
}
