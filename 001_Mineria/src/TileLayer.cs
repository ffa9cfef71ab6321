using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The buildings of a city shown under a root object, one BuildingView each, following the
/// city's building list. An overlay material, when given, is laid over the city's grid. A scene's
/// loading, when given, ends once the buildings are up.
/// </summary>
public sealed class TileLayer : DisposableObject
{
	public TileLayer(PlayerCity city, ICollection<BuildingView> views, GameObject root, ILoadingProgress progress, Material overlay)
	{
		this.city = city;
		this.root = root;
		this.views = (views != null) ? views : new List<BuildingView>();
		if (overlay != null)
		{
			this.overlay = new AlphaOverlay(root.transform, overlay);
			this.overlay.SetCellSize(CoordinateConverter.TileSize);
			this.overlay.SetGrid(city.Grid);
			this.overlay.SetVisible(true);
		}
		this.city.Buildings.CollectionChanged += this.OnBuildingsChanged;
		this.Refresh();
		if (progress != null)
		{
			progress.Target = 1f;
			Mineria.Utils.UpdateManager.BeginInvoke(progress.FinishLoading);
		}
	}

	public PlayerCity GetCity()
	{
		return this.city;
	}

	private void OnBuildingsChanged(object sender, CollectionChangedEventArgs e)
	{
		this.Refresh();
	}

	/// <summary>
	/// Views of removed buildings are disposed, new buildings get a view.
	/// </summary>
	private void Refresh()
	{
		List<BuildingView> gone = new List<BuildingView>();
		foreach (BuildingView view in this.views)
		{
			if (!this.city.Buildings.Contains(view.GetBuilding()))
			{
				gone.Add(view);
			}
		}
		foreach (BuildingView view in gone)
		{
			this.views.Remove(view);
			view.Dispose();
		}
		foreach (Building building in this.city.Buildings)
		{
			if (!this.HasView(building))
			{
				this.views.Add(new BuildingView(building, this.city, this.root.transform, this.views));
			}
		}
	}

	private bool HasView(Building building)
	{
		foreach (BuildingView view in this.views)
		{
			if (view.GetBuilding() == building)
			{
				return true;
			}
		}
		return false;
	}

	protected override void _DisposeInternal()
	{
		this.city.Buildings.CollectionChanged -= this.OnBuildingsChanged;
		foreach (BuildingView view in this.views)
		{
			view.Dispose();
		}
		this.views.Clear();
		ReferenceUtil.DestroyAndClear(ref this.overlay);
	}

	private PlayerCity city;

	private GameObject root;

	private ICollection<BuildingView> views;

	private AlphaOverlay overlay;
}
