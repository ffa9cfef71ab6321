using Mineria.GUI;
using UnityEngine;

/// <summary>
/// The continent map in ContinentDialog: one tile per section, 128 px each, in a tile map child.
/// Zoom scales the control; a tap that was no drag jumps the world map to the tapped cell.
/// </summary>
public sealed class ContinentMapView : UIControl
{
	public ContinentMapView(GameObject parent, Material material) : base(NewChild(parent, typeof(ContinentMapView).Name))
	{
		this.material = material;
		this.zoom = 1f;
		this.referenceZoom = 1f;
		this.minimumZoom = 0f;
	}

	/// <summary>
	/// A new empty object under parent.
	/// </summary>
	public static GameObject NewChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = Vector3.zero;
		child.transform.localScale = Vector3.one;
		return child;
	}

	public Continent GetContinent()
	{
		return this.continent;
	}

	/// <summary>
	/// Builds the section tiles again; neutral sections use tile 0, the others tile 1.
	/// </summary>
	public void SetContinent(Continent continent)
	{
		this.continent = continent;
		ReferenceUtil.DestroyAndClear(ref this.tiles);
		int columns = ContinentRegistry.Current.ContinentSectionWidth;
		int rows = ContinentRegistry.Current.ContinentSectionHeight;
		this.tiles = new TileMap(this.UIObject.transform, this.material, 1, 2, columns, rows, 128f, 128f);
		for (int x = 0; x < columns; x++)
		{
			for (int y = 0; y < rows; y++)
			{
				Tile tile = new Tile();
				tile.TileID = (byte)((continent.fgf == null || continent.fgf.IsNeutral(x, y)) ? 0 : 1);
				this.tiles.Tiles[x, y] = tile;
			}
		}
		this.tiles.UpdateTileMap();
		this.SetDetailLevel(this.detailLevel);
	}

	public float GetZoom()
	{
		return this.zoom;
	}

	/// <summary>
	/// Clamped to the minimum and maximum zoom; the control's scale follows.
	/// </summary>
	public void SetZoom(float zoom)
	{
		zoom = Mathf.Clamp(zoom, this.minimumZoom, this.GetMaximumZoom());
		if (zoom > 0f && this.zoom > 0f)
		{
			this.UIObject.transform.localScale = this.UIObject.transform.localScale * (zoom / this.zoom);
		}
		this.zoom = zoom;
	}

	public void SetReferenceZoom(float zoom)
	{
		this.referenceZoom = zoom;
	}

	public void SetMinimumZoom(float zoom)
	{
		this.minimumZoom = zoom;
	}

	public float GetMaximumZoom()
	{
		// The dialog scales the reference zoom by the reference size in pixels: taken per section
		// (128 px), the maximum is four times it.
		return this.referenceZoom * 4f / 128f;
	}

	public float GetOverviewZoom()
	{
		return this.minimumZoom;
	}

	/// <summary>
	/// 0 overview, 1 sections, 2 full detail. The tiles show from level 1 up.
	/// </summary>
	public void SetDetailLevel(int level)
	{
		this.detailLevel = level;
		if (this.tiles != null)
		{
			this.tiles.TileObject.SetActive(level > 0);
		}
	}

	public float GetReferenceWidth()
	{
		return ContinentRegistry.Current.ContinentSectionWidth * 128f;
	}

	public float GetReferenceHeight()
	{
		return ContinentRegistry.Current.ContinentSectionHeight * 128f;
	}

	public float GetWidth()
	{
		return this.GetReferenceWidth() * this.zoom;
	}

	public float GetHeight()
	{
		return this.GetReferenceHeight() * this.zoom;
	}

	public void BeginDrag(Vector3 local)
	{
		this.dragStart = local;
		this.dragging = true;
	}

	public void EndDrag()
	{
		this.dragging = false;
	}

	/// <summary>
	/// local is a point of the tile map in pixels (y from the map's z). It is turned into a cell
	/// of the continent and the world map jumps there.
	/// </summary>
	public void FocusOn(Vector3 local)
	{
		if (this.continent != null && !this.dragging)
		{
			float x = (local.x + this.GetReferenceWidth() / 2f) / 128f * ContinentRegistry.Current.SECTION_TILE_WIDTH;
			float y = (local.y + this.GetReferenceHeight() / 2f) / 128f * ContinentRegistry.Current.SECTION_TILE_HEIGHT;
			SH.Scene.MainScene.SendArmyToCoords(this.continent, new Vector2(x, y));
		}
	}

	protected override void _DisposeInternal()
	{
		ReferenceUtil.DestroyAndClear(ref this.tiles);
		UnityEngine.Object.Destroy(this.UIObject);
		base._DisposeInternal();
	}

	private Material material;

	private Continent continent;

	private TileMap tiles;

	private float zoom;

	private float referenceZoom;

	private float minimumZoom;

	private int detailLevel;

	private bool dragging;

	private Vector3 dragStart;
}
