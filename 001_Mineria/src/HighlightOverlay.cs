using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

/// <summary>
/// Ground tiles under the map view: columns by rows tiles starting at the view's corner, each
/// drawn with the style and variant IMapTile picks for it. One tile map is kept per style.
/// </summary>
public sealed class HighlightOverlay : DisposableObject
{
	public HighlightOverlay(int columns, int rows, IMapTile source, Transform parent)
	{
		this.columns = columns;
		this.rows = rows;
		this.source = source;
		this.parent = parent;
		this.maps = new Dictionary<TileStyle, TileMap>();
	}

	/// <summary>
	/// Redraws only when the view's corner moved to another tile.
	/// </summary>
	public void brl(Rectangle view)
	{
		long originX = view.X - (view.X % 2L + 2L) % 2L;
		long originY = view.Y - (view.Y % 2L + 2L) % 2L;
		if (this.drawn && originX == this.originX && originY == this.originY)
		{
			return;
		}
		this.drawn = true;
		this.originX = originX;
		this.originY = originY;
		foreach (TileMap map in this.maps.Values)
		{
			System.Array.Clear(map.Tiles, 0, map.Tiles.Length);
		}
		for (int x = 0; x < this.columns; x++)
		{
			for (int y = 0; y < this.rows; y++)
			{
				long cellX = originX + x * 2L;
				long cellY = originY + y * 2L;
				TileStyle style = this.source.GetTileStyle(new Rectangle { X = cellX, Y = cellY, Width = 2L, Height = 2L });
				TileMap map = this.GetMap(style);
				Tile tile = new Tile();
				tile.TileID = this.source.RollTileVariant((int)cellX, (int)cellY);
				tile.Scale = 2f / style.gqg;
				tile.FlipX = style.gqi && Random.Range(0, 2) == 0;
				tile.FlipY = style.gqj && Random.Range(0, 2) == 0;
				map.Tiles[x, y] = tile;
			}
		}
		foreach (TileMap map in this.maps.Values)
		{
			// TileMap centres its mesh on its object, so the object sits at the middle of the area.
			map.TileObject.transform.localPosition = CoordinateConverter.TileToWorld(new Vector2(originX + this.columns, originY + this.rows));
			map.UpdateTileMap();
		}
	}

	private TileMap GetMap(TileStyle style)
	{
		TileMap map;
		if (!this.maps.TryGetValue(style, out map))
		{
			map = new TileMap(this.parent, style.gqd, style.gqf, style.gqe, this.columns, this.rows, CoordinateConverter.TileSize * 2f, CoordinateConverter.TileSize * 2f);
			this.maps.Add(style, map);
		}
		return map;
	}

	protected override void _DisposeInternal()
	{
		foreach (TileMap map in this.maps.Values)
		{
			map.Dispose();
		}
		this.maps.Clear();
	}

	private int columns;

	private int rows;

	private IMapTile source;

	private Transform parent;

	private Dictionary<TileStyle, TileMap> maps;

	private bool drawn;

	private long originX;

	private long originY;
}
