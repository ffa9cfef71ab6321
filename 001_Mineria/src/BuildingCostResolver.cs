/// <summary>
/// The troop records of a spied city: its owner's catalog, at the level the owner has reached
/// in each troop type (levels[type]) whatever level is asked.
/// </summary>
public sealed class BuildingCostResolver : ICellProvider
{
    private readonly GameCatalog _catalog;
    private readonly int[] _levels;

    public BuildingCostResolver(GameCatalog catalog, int[] levels)
    {
        _catalog = catalog;
        _levels = levels;
    }

    public GridCell GetCell(int type, int level)
    {
        if (_levels != null && 0 <= type && type < _levels.Length)
            level = _levels[type];
        return _catalog == null ? null : _catalog.FindCell(type, level);
    }
}
