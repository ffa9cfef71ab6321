/*
 * Holds one 32×32 block of map cells and its armies at SectorX, SectorY. These are serialized
 * under the names A to D, while the parent link and caches are transient. Setting the cells, the
 * armies or a different Parent rebuilds CellCache. The rebuilt cache lists the neighbor cells from
 * SectorCellIndex, present only when the parent is set and is not the world map, followed by the
 * sector's own cells. Assign copies state from another sector at the same coordinates, cloning
 * each cell and army. Disposal destroys both caches before the base cleanup.
 */
using System.Collections.Generic;
using fastJSON;
using Mineria.Data;
using SH.Model;

public sealed class MapSector : ObservableEntity, IAssignable
{
	[SerializedName("C")]
	public MapCell[] MapCellsArray
	{
		get
		{
			return this.cells;
		}
		set
		{
			this.cells = value;
			this.RebuildCellCache();
		}
	}

	[SerializedName("D")]
	public Army[] ArmiesArray
	{
		get
		{
			// Returns a new array built from the cache each time it is read.
			return this.ArmyCache.ToArray();
		}
		set
		{
			this.ArmyCache.Assign(value);
			this.RebuildCellCache();
		}
	}

	[Transient]
	public Continent Parent
	{
		get
		{
			return this.parent;
		}
		set
		{
			if (this.parent != value)
			{
				this.parent = value;
				// Neighbor cells are fetched only for a non-null, non-world-map parent, and are
				// dropped to null otherwise; the rebuild then reflects the change.
				this.neighborCells = (this.parent == null || this.parent.IsWorldMap) ? null : SectorCellIndex.Instance.fqe(this);
				this.RebuildCellCache();
			}
		}
	}

	[Transient]
	public string Key
	{
		get
		{
			return MapSector.FormatKey(this.parent, this.SectorX, this.SectorY);
		}
	}

	/// <summary>
	/// The parts follow the formatted key too, so it stays one per sector also where the format's
	/// text is not at hand (the stand-in string table gives its id).
	/// </summary>
	public static string FormatKey(Continent parent, int x, int y)
	{
		// A sector without a parent formats with continent −1. For example, x 3 and y 5 end in
		// "/-1/3/5".
		int continent = (parent != null) ? parent.ffx : -1;
		return string.Format(StringTable.Get2(1990686071), continent, x, y) + "/" + continent + "/" + x + "/" + y;
	}

	public bool IsInside(long x, long y)
	{
		// The x range is [SectorX × 32, (SectorX + 1) × 32), and y follows the same rule. For
		// SectorX 2 this is 64 through 95. The products are computed in int before being widened
		// to long.
		return (long)(this.SectorX * 32) <= x && x < (long)((this.SectorX + 1) * 32) && (long)(this.SectorY * 32) <= y && y < (long)((this.SectorY + 1) * 32);
	}

	public void Assign(object o)
	{
		MapSector other = o as MapSector;
		// Objects that are not MapSector, and sectors at other coordinates, are ignored.
		if (other != null && this.SectorX == other.SectorX && this.SectorY == other.SectorY)
		{
			MapCell[] copiedCells = null;
			if (other.MapCellsArray != null)
			{
				copiedCells = new MapCell[other.MapCellsArray.Length];
				for (int i = 0; i < copiedCells.Length; i++)
				{
					copiedCells[i] = ReferenceUtil.CloneIfCloneable<MapCell>(other.MapCellsArray[i]);
				}
			}
			// Going through the property rebuilds CellCache. A source with null cells leaves this
			// sector with null cells.
			this.MapCellsArray = copiedCells;
			List<Army> list = new List<Army>();
			foreach (Army value in other.ArmyCache.Items)
			{
				list.Add(ReferenceUtil.CloneIfCloneable<Army>(value));
			}
			this.ArmyCache.Assign(list);
		}
	}

	private void RebuildCellCache()
	{
		// Neighbor cells come first and the sector's own cells follow, each group in its stored
		// order.
		List<MapCell> list = new List<MapCell>();
		if (this.neighborCells != null)
		{
			for (int i = 0; i < this.neighborCells.Count; i++)
			{
				list.Add(this.neighborCells[i]);
			}
		}
		if (this.cells != null)
		{
			for (int j = 0; j < this.cells.Length; j++)
			{
				list.Add(this.cells[j]);
			}
		}
		this.CellCache.Assign(list);
	}

	protected override void _DisposeInternal()
	{
		ReferenceUtil.DestroyAndClear<TimestampBasedCache<MapCell>>(ref this.CellCache);
		ReferenceUtil.DestroyAndClear<TimestampBasedCache<Army>>(ref this.ArmyCache);
		base._DisposeInternal();
	}

	[SerializedName("A")]
	public int SectorX;

	[SerializedName("B")]
	public int SectorY;

	private MapCell[] cells;

	[Transient]
	public TimestampBasedCache<MapCell> CellCache = new TimestampBasedCache<MapCell>(true);

	[Transient]
	public TimestampBasedCache<Army> ArmyCache = new TimestampBasedCache<Army>(true);

	[Transient]
	private List<MapCell> neighborCells;

	[Transient]
	private Continent parent;
}
