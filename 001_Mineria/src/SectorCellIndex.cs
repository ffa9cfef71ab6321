using System;
using System.Collections.Generic;
using SH.Model;

/// <summary>
/// Finds cells of the surrounding sectors that reach into a sector, from the sectors MapView
/// holds, so a large cell on a sector border is shown from both sides.
/// </summary>
public sealed class SectorCellIndex
{
	public static readonly SectorCellIndex Instance = new SectorCellIndex();

	public List<MapCell> fqe(MapSector sector)
	{
		List<MapCell> result = new List<MapCell>();
		DateTime fetched;
		for (int dx = -1; dx <= 1; dx++)
		{
			for (int dy = -1; dy <= 1; dy++)
			{
				if ((dx != 0 || dy != 0) && sector.SectorX + dx >= 0 && sector.SectorY + dy >= 0)
				{
					MapSector near = MapView.Find(MapSector.FormatKey(sector.Parent, sector.SectorX + dx, sector.SectorY + dy), out fetched);
					if (near != null && near.MapCellsArray != null)
					{
						foreach (MapCell cell in near.MapCellsArray)
						{
							if (Reaches(sector, cell))
							{
								result.Add(cell);
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// True when the cell's square overlaps the sector's 32×32 area.
	/// </summary>
	private static bool Reaches(MapSector sector, MapCell cell)
	{
		int size = Math.Max(1, cell.Info.TileSize);
		return cell.X < (sector.SectorX + 1) * 32 && sector.SectorX * 32 < cell.X + size && cell.Y < (sector.SectorY + 1) * 32 && sector.SectorY * 32 < cell.Y + size;
	}
}
