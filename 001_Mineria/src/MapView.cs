using System;
using System.Collections.Generic;
using Mineria.Utils;

/// <summary>
/// Sectors last received from the server, by key, with the time they arrived. Blocks made again
/// for a sector start from this copy.
/// </summary>
public static class MapView
{
	private static readonly Dictionary<string, KeyValuePair<DateTime, MapSector>> sectors = new Dictionary<string, KeyValuePair<DateTime, MapSector>>();

	public static MapSector Find(string key, out DateTime fetched)
	{
		KeyValuePair<DateTime, MapSector> entry;
		lock (sectors)
		{
			if (sectors.TryGetValue(key, out entry))
			{
				fetched = entry.Key;
				return entry.Value;
			}
		}
		fetched = DateTime.MinValue;
		return null;
	}

	/// <summary>
	/// Keeps a copy, so later changes to the shown sector do not reach the cache.
	/// </summary>
	public static void Store(MapSector sector, DateTime fetched)
	{
		MapSector copy = new MapSector();
		copy.SectorX = sector.SectorX;
		copy.SectorY = sector.SectorY;
		copy.Assign(sector);
		lock (sectors)
		{
			sectors[sector.Key] = new KeyValuePair<DateTime, MapSector>(fetched, copy);
		}
	}

	/// <summary>
	/// Forgets every sector, e.g. when another player signs in.
	/// </summary>
	public static void WipeCache()
	{
		lock (sectors)
		{
			sectors.Clear();
		}
	}
}
