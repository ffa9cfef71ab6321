/*
 * Keeps a tile map in step with a grid data model: a tile for each cell the model reports present,
 * and none where it reports no cell. The constructor builds a TileMap sized to the model's columns
 * and rows, with tiles twice CoordinateConverter.TileSize. It subscribes to PropertyChanged when
 * the model supports it, then does a first refresh. Change events defer the refresh through
 * UpdateManager.BeginInvoke, and the deferred call is skipped once the grid is disposed. Disposing
 * also unsubscribes and destroys the tile map.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Mineria.GUI;
using Mineria.Utils;
using Mineria.Data;

/// <summary>
/// Purposes
/// 1. Maintain the tilemap
/// 
///  -> distribute data from the model to the view
/// 
/// </summary>

public sealed class WorldMapGrid : DisposableObject
{
	private Transform _VirtualizationParent;
	private Material _Material;
	private TileMap _TileMap;
	
	private IGridSize _DataModel;

	public WorldMapGrid(Transform parent, IGridSize dataModel, Material material)
	{
		_VirtualizationParent = parent;
		_Material = material;
		_DataModel = dataModel;
		// TileSize is read once here, so later changes to CoordinateConverter.TileSize do not
		// resize this map.
		_TileMap = new TileMap(_VirtualizationParent, _Material, 1, 1, _DataModel.Columns, _DataModel.Rows, CoordinateConverter.TileSize * 2f, CoordinateConverter.TileSize * 2f);
		
		//subscribe to chages to the model
		INotifyPropertyChanged mapPtr = _DataModel as INotifyPropertyChanged;
		if (mapPtr != null)
			mapPtr.PropertyChanged += RefreshTiles;
		
		RefreshTiles();
	}
	
	/// <summary>
	/// The refresh runs later through UpdateManager rather than inside the event handler;
	/// RefreshTilesIfAlive skips it if the grid was disposed in between.
	/// </summary>
	void RefreshTiles(object sender, PropertyChangedEventArgs e)
	{
		UpdateManager.BeginInvoke(RefreshTilesIfAlive);
	}
	
	public void RefreshTiles()
	{
		// The mesh is rebuilt only when a tile was added or removed. Existing tiles are left as
		// they are, so each keeps its random look across refreshes.
		bool somethigChanged = false;
		for(int x = 0; x < _DataModel.Columns; ++x)
		{
			for(int y = 0; y < _DataModel.Rows; ++y)
			{
				if (_DataModel.HasCell(x, y) == false)
				{
					//data not here, but there is a tile
					if (_TileMap.Tiles[x, y] != null)
					{
						_TileMap.Tiles[x, y] = null;
						somethigChanged = true;
					}
				}
				else if (_TileMap.Tiles[x, y] == null)
				{
					//data is here, but theirs no tile
					_TileMap.Tiles[x, y] = new Tile();
					_TileMap.Tiles[x, y].TileID = 0;
					_TileMap.Tiles[x,y].Scale = 2;
					// The integer Range excludes its upper bound, so this gives 0 or 1: a coin
					// flip for each axis.
					_TileMap.Tiles[x,y].FlipX = UnityEngine.Random.Range(0,2) == 0;
					_TileMap.Tiles[x,y].FlipY = UnityEngine.Random.Range(0,2) == 0;
					
					// Range(0,5) gives 0 to 4, so each offset component is one of 0, 0.05, 0.1,
					// 0.15 or 0.2.
					_TileMap.Tiles[x,y].Offset = new Vector2(UnityEngine.Random.Range(0,5) * 0.05f, UnityEngine.Random.Range(0,5) * 0.05f);
					
					// Range(0,4) yields 0 to 3, so all four cases are reachable and Rotation is
					// always set.
					switch(UnityEngine.Random.Range(0,4))
					{
						case 0: _TileMap.Tiles[x,y].Rotation = Tile.ROTATION.ClockWise_0; break;
						case 1: _TileMap.Tiles[x,y].Rotation = Tile.ROTATION.ClockWise_90; break;
						case 2: _TileMap.Tiles[x,y].Rotation = Tile.ROTATION.ClockWise_180; break;
						case 3: _TileMap.Tiles[x,y].Rotation = Tile.ROTATION.ClockWise_270; break;
					}
					
					somethigChanged = true;
				}
			}
		}
		
		if (somethigChanged == true)
		{
			_TileMap.UpdateTileMap();
			// The sorting layer is set after UpdateTileMap, on the object that UpdateTileMap has
			// just refreshed.
			_TileMap.TileObject.renderer.sortingLayerName = ZSLayer.MapObjects;
		}
	}
	
	protected override void _DisposeInternal()
	{
		INotifyPropertyChanged mapPtr = _DataModel as INotifyPropertyChanged;
		if (mapPtr != null)
			mapPtr.PropertyChanged -= RefreshTiles;
		
		// The handler is removed before this point, so no new refresh is queued; one already
		// queued finds IsDisposed set and does nothing.
		ReferenceUtil.DestroyAndClear(ref _TileMap);
	}
	
	void RefreshTilesIfAlive()
	{
		if (IsDisposed == false)
			RefreshTiles();
	}
}
