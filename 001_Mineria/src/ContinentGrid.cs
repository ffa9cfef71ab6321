/*
 * Holds a continent's grid of section cells and derives four square control areas, one per
 * faction, each grown from its own grid corner. UpdateCell accepts a cell only when its data is
 * newer, recomputes all four areas, and alerts the player about captures on the current continent;
 * ApplyArea posts a notice when the player's own area changes size. The area properties compute
 * lazily from Cells on first read. The point tests IsNeutral, azm, CanEnter and IsInRegion read
 * those properties and take tile coordinates, while Cells is indexed by section.
 */
using System;
using fastJSON;
using Mineria.Data;
using SH.Model;
using UnityEngine;

public sealed class ContinentGrid
{
	public void UpdateCell(TempleSlot a)
	{
		// Locks on the instance, so the cell replacement and the area recalculation happen as one
		// step with respect to other UpdateCell callers.
		lock (this)
		{
			// Out-of-range section coordinates and data no newer than the stored cell's
			// LastUpdated are dropped, so an older or duplicate update never overwrites a fresher
			// one.
			if (0 <= a.SectionX && a.SectionX < Cells.Length && 0 <= a.SectionY && a.SectionY < Cells[a.SectionX].Length && a.LastUpdated > Cells[a.SectionX][a.SectionY].LastUpdated)
			{
				TempleSlot previous = Cells[a.SectionX][a.SectionY];
				Cells[a.SectionX][a.SectionY] = a;
				// Every accepted update recomputes all four areas, even when ownership did not
				// change.
				RecalculateAreas();
				// Alerts apply only on the player's current continent, when the Label differs from
				// the replaced cell's Label and the new cell has an Owner.
				if (ContinentId == Player.Current.Continent.Id && previous != null && a != null && previous.Label != a.Label && a.Owner != null)
				{
					// Section type 4 gets a warning, and type 3 gets an alert only when the
					// section's faction equals the player's; any other type posts nothing.
					int num = ContinentRegistry.Current.GetSectionType(a.SectionX, a.SectionY);
					if (num == 4)
					{
						MessageBox.ShowWarning(TimeFormatter.FormatLocalized("{0} of {1} captured Grid {2} from you", new object[]
						{
							LordInfo.FormatNameWithShortCode(a.Owner.Continent, a.Owner, a.Label),
							Player.Current.Continent.KingdomNameWithID,
							a.Zone
						}));
					}
					else if (num == 3 && ContinentRegistry.Current.GetSectionFaction(a.SectionX, a.SectionY) == Player.Current.Faction)
					{
						MessageBox.ShowAlert(TimeFormatter.FormatLocalized("Our garrison located at {0} lost control of Grid {1} to {2}, {3}", new object[]
						{
							Player.Current.Continent.KingdomNameWithID,
							a.Zone,
							LordInfo.FormatNameWithShortCode(a.Owner.Continent, a.Owner, a.Label),
							Player.Current.FactionName
						}));
					}
				}
			}
		}
	}

	public bool IsNeutral(int x, int y)
	{
		// True when the tile lies in none of the four faction areas; each property read may
		// compute its area the first time.
		return !Air.Contains((long)x, (long)y) && !Water.Contains((long)x, (long)y) && !Fire.Contains((long)x, (long)y) && !Earth.Contains((long)x, (long)y);
	}

	public bool azm(int x, int y)
	{
		return !IsNeutral(x, y);
	}

	public bool CanEnter(int x, int y, int faction)
	{
		// True when the tile lies in an area held by a faction other than the given one, with Air
		// 0, Fire 1, Earth 2, Water 3; a tile in no area, or only in the caller's own, gives
		// false.
		return (Air.Contains((long)x, (long)y) && faction != 0) || (Fire.Contains((long)x, (long)y) && faction != 1) || (Water.Contains((long)x, (long)y) && faction != 3) || (Earth.Contains((long)x, (long)y) && faction != 2);
	}

	public bool IsInRegion(int x, int y, int faction)
	{
		bool result = false;
		int num = faction;
		// A faction outside 0 to 3 matches no case and returns false.
		switch (num)
		{
		case 0:
			result = Air.Contains((long)x, (long)y);
			break;
		case 1:
			result = Fire.Contains((long)x, (long)y);
			break;
		case 2:
			result = Earth.Contains((long)x, (long)y);
			break;
		case 3:
			result = Water.Contains((long)x, (long)y);
			break;
		}
		return result;
	}

	[Transient]
	public Rectangle Air
	{
		get
		{
			// Computed once on first read; later values come only through RecalculateAreas
			// replacing the field.
			if (airArea == null)
			{
				airArea = ComputeControlArea(0, 0, 0, 1, 1);
			}
			return airArea;
		}
	}

	[Transient]
	public Rectangle Fire
	{
		get
		{
			if (fireArea == null)
			{
				// Fire grows from section (last x, 0), stepping toward lower x and higher y.
				fireArea = ComputeControlArea(1, Cells.Length - 1, 0, -1, 1);
			}
			return fireArea;
		}
	}

	[Transient]
	public Rectangle Water
	{
		get
		{
			if (waterArea == null)
			{
				// Water starts at section (0, last y), taking the last y from Cells[0], so every
				// column is taken to have that length.
				waterArea = ComputeControlArea(3, 0, Cells[0].Length - 1, 1, -1);
			}
			return waterArea;
		}
	}

	[Transient]
	public Rectangle Earth
	{
		get
		{
			if (earthArea == null)
			{
				earthArea = ComputeControlArea(2, Cells.Length - 1, Cells[0].Length - 1, -1, -1);
			}
			return earthArea;
		}
	}

	public TempleSlot GetCellAt(int x, int y)
	{
		// Integer division turns tile coordinates into section indices and truncates toward zero,
		// so with a width of 16 tiles both -5 and 5 map to section 0.
		x /= ContinentRegistry.Current.SectionTileWidth;
		y /= ContinentRegistry.Current.SectionTileHeight;
		TempleSlot result;
		if (0 <= x && x < Cells.Length && 0 <= y && y < Cells[x].Length)
		{
			result = Cells[x][y];
		}
		else
		{
			// Outside the grid, a fresh slot is made for the computed section coordinates instead
			// of returning null.
			result = TempleSlot.Create(x, y);
		}
		return result;
	}

	private void RecalculateAreas()
	{
		// Each result goes through ApplyArea so the old area can be compared before it is
		// replaced.
		ApplyArea(0, ref airArea, ComputeControlArea(0, 0, 0, 1, 1));
		ApplyArea(1, ref fireArea, ComputeControlArea(1, Cells.Length - 1, 0, -1, 1));
		ApplyArea(3, ref waterArea, ComputeControlArea(3, 0, Cells[0].Length - 1, 1, -1));
		ApplyArea(2, ref earthArea, ComputeControlArea(2, Cells.Length - 1, Cells[0].Length - 1, -1, -1));
	}

	private void ApplyArea(int faction, ref Rectangle current, Rectangle updated)
	{
		// Notices are shown only for the player's own faction on the player's current continent.
		// An equal area, or one not computed before, posts nothing.
		if (current != null && ContinentId == Player.Current.Continent.Id && faction == Player.Current.Faction)
		{
			if (current.Width * current.Height < updated.Width * updated.Height)
			{
				MessageBox.ShowNotice(Localization.Get("Control Area Increased"));
			}
			else if (current.Width * current.Height > updated.Width * updated.Height)
			{
				MessageBox.ShowNotice(Localization.Get("Control Area Reduced"));
			}
		}
		current = updated;
	}

	private bool IsOwnedAt(int faction, int x, int y)
	{
		bool result = false;
		// Cells outside the grid count as unowned, which stops ComputeControlArea's growth loop at
		// the grid edge.
		if (0 <= x && x < Cells.Length && 0 <= y && y < Cells[x].Length)
		{
			result = Cells[x][y].IsOwnedByFaction(faction);
		}
		return result;
	}

	private bool IsSquareEdgeOwned(int faction, int startX, int startY, int stepX, int stepY, int size)
	{
		bool flag = true;
		// Checks the outer row and column of the square of side size + 1; size 0 checks the corner
		// alone. From corner (0,0) with steps (1,1) and size 2, it checks (2,0), (2,1), (2,2) and
		// (0,2), (1,2), (2,2).
		for (int i = 0; i <= size; i++)
		{
			flag &= IsOwnedAt(faction, startX + stepX * size, startY + stepY * i);
			flag &= IsOwnedAt(faction, startX + stepX * i, startY + stepY * size);
			if (!flag)
			{
				break;
			}
		}
		return flag;
	}

	private Rectangle ComputeControlArea(int faction, int startX, int startY, int stepX, int stepY)
	{
		int i;
		// i ends as the number of fully owned layers, the side of the largest held square; if
		// layers 0 and 1 are held and layer 2 is not, i is 2.
		for (i = 0; IsSquareEdgeOwned(faction, startX, startY, stepX, stepY, i); i++)
		{
		}
		i = Math.Min(i, ContinentRegistry.Current.ContinentSectionWidth - 1);
		// When the layer at i is wholly held by the faction owning the starting-row cell at that
		// distance, the square shrinks by one.
		int ofg = Cells[startX + stepX * i][startY].OwnerFaction;
		if (ofg != -1 && IsSquareEdgeOwned(ofg, startX, startY, stepX, stepY, i))
		{
			i--;
		}
		i = Math.Min(i, ContinentRegistry.Current.MaxControlSections);
		Rectangle result = new Rectangle();
		// A side below 2 leaves the rectangle unset here, so a faction needs at least a 2 by 2
		// block of sections.
		if (i >= 2)
		{
			// For a negative step the near edge is the far section: with startX 9 and i 3 this
			// gives min(9, 7) = 7, covering sections 7 to 9, then scales to tiles.
			result.X = Math.Min(startX, startX + stepX * i + 1) * ContinentRegistry.Current.SectionTileWidth;
			result.Y = Math.Min(startY, startY + stepY * i + 1) * ContinentRegistry.Current.SectionTileHeight;
			result.Width = ContinentRegistry.Current.SectionTileWidth * i;
			result.Height = ContinentRegistry.Current.SectionTileHeight * i;
		}
		return result;
	}

	[SerializedName("A")]
	public string ContinentId;

	[SerializedName("B")]
	public TempleSlot[][] Cells;

	/// <summary>
	/// The cached areas are marked Transient and start null, so after loading they are rebuilt from
	/// Cells on first read.
	/// </summary>
	[Transient]
	private Rectangle airArea;

	[Transient]
	private Rectangle fireArea;

	[Transient]
	private Rectangle waterArea;

	[Transient]
	private Rectangle earthArea;
}
