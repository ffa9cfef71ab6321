using System.Collections.Generic;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

/// <summary>
/// Keeps one MapCellView for each cell the map view cache holds in view.
/// </summary>
public sealed class MapLayer : DisposableObject
{
	public MapLayer(GameObject root)
	{
		this.root = root;
		this.views = new Dictionary<string, MapCellView>();
		MapViewCache.Instance.SubscribeCellChanges(this.OnCellsChanged);
		this.bfb();
	}

	public GameObject bfa()
	{
		return this.root;
	}

	/// <summary>
	/// Drops the views of cells that left the view and adds views for new ones.
	/// </summary>
	public void bfb()
	{
		Dictionary<string, MapCell> cells = new Dictionary<string, MapCell>();
		foreach (MapCell cell in MapViewCache.Instance.MapCellsInView)
		{
			cells[cell.Key] = cell;
		}
		List<string> gone = new List<string>();
		foreach (string key in this.views.Keys)
		{
			if (!cells.ContainsKey(key))
			{
				gone.Add(key);
			}
		}
		foreach (string key in gone)
		{
			this.views[key].Dispose();
			this.views.Remove(key);
		}
		foreach (KeyValuePair<string, MapCell> pair in cells)
		{
			if (!this.views.ContainsKey(pair.Key))
			{
				this.views.Add(pair.Key, new MapCellView(pair.Value, this.root.transform));
			}
		}
	}

	/// <summary>
	/// Builds every view again, e.g. after the player changed.
	/// </summary>
	public void jrw()
	{
		this.Clear();
		this.bfb();
	}

	private void OnCellsChanged(object sender, CollectionChangedEventArgs e)
	{
		UpdateManager.BeginInvoke(this.RefreshIfAlive);
	}

	private void RefreshIfAlive()
	{
		if (!this.IsDisposed)
		{
			this.bfb();
		}
	}

	private void Clear()
	{
		foreach (MapCellView view in this.views.Values)
		{
			view.Dispose();
		}
		this.views.Clear();
	}

	protected override void _DisposeInternal()
	{
		MapViewCache.Instance.UnsubscribeCellChanges(this.OnCellsChanged);
		this.Clear();
	}

	private GameObject root;

	private Dictionary<string, MapCellView> views;
}
