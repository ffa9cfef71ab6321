/// <summary>
/// One battle side's troop cells: the catalog that side fought with (the current one when the
/// record holds none) and the side's stat values by stat id.
/// </summary>
public sealed class CellProvider : ICellProvider
{
	public CellProvider(GameCatalog catalog, int[] stats)
	{
		this.catalog = catalog;
		this.stats = stats;
	}

	public GridCell GetCell(int type, int level)
	{
		return ((this.catalog != null) ? this.catalog : GameCatalog.Current).GetCell(type, level);
	}

	/// <summary>
	/// 0 for a stat the side does not have.
	/// </summary>
	public int GetStat(int id)
	{
		return acp.kel(id, this.stats);
	}

	private GameCatalog catalog;

	private int[] stats;
}
