using fastJSON;
using Mineria.Data;
using SH.Model;
using UnityEngine;

public sealed partial class Continent
{
    [SerializedName("R")]
    public ContinentElements ElementRegions;

    /// <summary>
    /// The continent's war season, shown when the player enters it.
    /// </summary>
    [SerializedName("S")]
    public int ffx;

    [SerializedName("T")]
    public bool IsReady;

    /// <summary>
    /// The armies marching on the continent while it is in view.
    /// </summary>
    [Transient]
    public TimestampBasedCache<Army> MarchingArmies = new TimestampBasedCache<Army>(true);

    [Transient]
    public bool IsActive;

    /// <summary>
    /// The factions' areas and temples, and the latest notice, as 701 pushes them.
    /// </summary>
    [Transient]
    public ContinentGrid fgf;

    [Transient]
    public MailRecord Resource;

    public void UpdateArmy(TempleSlot slot)
    {
        if (fgf != null)
            fgf.UpdateCell(slot);
    }

    // Its place in the world grid and its number, under the names the map code reads them by.
    [Transient] public int Column { get { return OffsetX; } }
    [Transient] public int Row { get { return OffsetY; } }
    [Transient] public int fga { get { return OffsetX; } }
    [Transient] public int fgb { get { return OffsetY; } }
    [Transient] public int c { get { return Index; } }
    [Transient] public long X { get { return OffsetX; } }
    [Transient] public long Y { get { return OffsetY; } }

    /// <summary>
    /// Set once the continent's king has named it; the name then shows with the level of the
    /// guild that holds the king's temple.
    /// </summary>
    [SerializedName("U")]
    public bool IsNamed;

    [SerializedName("V")]
    public int GuildLevel;

    /// <summary>
    /// The king's temple (the central section's, level 4) as 701 pushes it, or null before.
    /// </summary>
    [Transient]
    public TempleSlot fgd
    {
        get { return fgf == null ? null : fgf.GetCellAt(WorldMap.Current.CONTINENT_TILE_WIDTH / 2, WorldMap.Current.CONTINENT_TILE_HEIGHT / 2); }
    }

    [Transient] public TempleSlot fge { get { return fgd; } }
    [Transient] public TempleSlot TempleCore { get { return fgd; } }
    [Transient] public TempleSlot Ownership { get { return fgd; } }

    public bool Contains(Continent other)
    {
        return other != null && BoundingBox.Contains(other.BoundingBox);
    }

    public bool IsTempleLocationYours(Continent temple)
    {
        return Is(temple);
    }

    public void Activate()
    {
        IsActive = true;
    }

    public void Activate(bool active)
    {
        IsActive = active;
    }

    public void Deactivate()
    {
        IsActive = false;
    }

    public Vector2 fgk(Vector2 global)
    {
        return ToLocal(global);
    }

    /// <summary>
    /// The cell at the continent's own tile.
    /// </summary>
    public MapCell GetCell(Vector2 local)
    {
        Vector2 global = ToGlobal(local);
        return WorldMap.Current.GetMapCellByDisplayCoords((int)global.x, (int)global.y);
    }
}
