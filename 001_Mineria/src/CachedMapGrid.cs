/*
 * Wraps an IGridSize, forwarding cell and size queries to it. It hands out one pooled MapTile per
 * in-bounds coordinate, created on first request and reused afterwards. Disposal returns every
 * cached tile to the MapTile pool.
 */
using Mineria.Data;
using System.Collections.Generic;

public sealed class CachedMapGrid : DisposableObject, IGridSize
{
    private IGridSize _source;
    private Dictionary<int, MapTile> _tiles;

    public CachedMapGrid(IGridSize source)
    {
        _source = source;
        _tiles = new Dictionary<int, MapTile>();
    }

    public bool HasCell(int x, int y)
    {
        return _source.HasCell(x, y);
    }

    public int GetCellValue(int x, int y)
    {
        return _source.GetCellValue(x, y);
    }

    /// <summary>
    /// Walkability and access both reduce to whether the source has the cell.
    /// </summary>
    public bool IsWalkable(int x, int y) { return HasCell(x, y); }
    public bool CanAccess(int x, int y) { return HasCell(x, y); }
    public int GetAccessValue(int x, int y) { return GetCellValue(x, y); }

    /// <summary>
    /// Tiles are keyed by row-major index y * Columns + x, e.g. (3, 2) in a 10-column grid is 23.
    /// Out-of-bounds coordinates return null without touching the cache.
    /// </summary>
    public IRankable GetTile(int x, int y)
    {
        MapTile tile = null;
        if (MathUtils.IsInBounds(x, y, _source.Columns, _source.Rows) && !_tiles.TryGetValue(y * _source.Columns + x, out tile))
        {
            tile = MapTile.GetPool().Get(x, y);
            _tiles.Add(y * _source.Columns + x, tile);
        }
        return tile;
    }

    public int Columns
    {
        get { return _source.Columns; }
    }

    public int Rows
    {
        get { return _source.Rows; }
    }

    protected override void _DisposeInternal()
    {
        if (_tiles != null)
        {
            foreach (MapTile tile in _tiles.Values)
            {
                if (tile != null)
                {
                    MapTile.GetPool().Recycle(tile);
                }
            }
            _tiles.Clear();
            _tiles = null;
        }
    }
}
