using System;
using fastJSON;
using Mineria.Data;
using UnityEngine;

/// <summary>
/// One continent (kingdom) of the world as ContinentRegistry lists it: its id (ffu, also ID, Id,
/// ContinentID, ContinentId), its game server and addresses (ffv, ffw), its place in the world
/// grid (OffsetX, OffsetY, in continents) and its state. Map coordinates are the continent's own
/// tiles plus its offset times the continent size.
/// </summary>
public sealed partial class Continent
{
    [SerializedName("A")]
    public string ffu;

    [SerializedName("B")]
    public string NameKey;

    [SerializedName("C")]
    public int Index;

    [SerializedName("D")]
    public string ServerId;

    [SerializedName("E")]
    public string[] ffv;

    [SerializedName("F")]
    public string ffw;

    [SerializedName("G")]
    public int OffsetX;

    [SerializedName("H")]
    public int OffsetY;

    [SerializedName("I")]
    public bool IsSystemContinent;

    [SerializedName("J")]
    public bool IsTutorial;

    [SerializedName("K")]
    public bool IsWorldMap;

    [SerializedName("L")]
    public DateTime MaintenanceStart;

    [SerializedName("M")]
    public DateTime MaintenanceEnd;

    /// <summary>
    /// From when the continent's maintenance is announced.
    /// </summary>
    [SerializedName("N")]
    public DateTime MaintenanceNotice;

    [SerializedName("O")]
    public DateTime WarStart;

    [SerializedName("P")]
    public DateTime WarEnd;

    [SerializedName("Q")]
    public ContinentRegion Region;

    /// <summary>
    /// The continent in play: the player's own outside the tutorial, else the registry's Default.
    /// </summary>
    public static Continent Current
    {
        get { return Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial ? Player.Current.Continent : ContinentRegistry.Current.Default; }
    }

    [Transient] public string ID { get { return ffu; } }
    [Transient] public string Id { get { return ffu; } }
    [Transient] public string ContinentID { get { return ffu; } }
    [Transient] public string ContinentId { get { return ffu; } }
    public bool Is(Continent other) { return other != null && other.ffu == ffu; }
    [Transient] public string Name { get { return Localization.Get(NameKey); } }
    [Transient] public string KingdomNameWithID { get { return string.Format("{0} #{1}", Name, Index); } }
    [Transient] public Point MapOffset { get { return new Point(OffsetX * WorldMap.Current.CONTINENT_TILE_WIDTH, OffsetY * WorldMap.Current.CONTINENT_TILE_HEIGHT); } }

    [Transient]
    public bool IsUnderMaintenance
    {
        get { return MaintenanceStart <= ServerClock.GetUtcNow() && ServerClock.GetUtcNow() < MaintenanceEnd; }
    }

    [Transient]
    public bool IsNearMaintenance
    {
        get { return MaintenanceNotice <= ServerClock.GetUtcNow() && ServerClock.GetUtcNow() < MaintenanceStart; }
    }

    [Transient]
    public bool IsCurrentlyOpenForWar
    {
        get { return WarStart <= ServerClock.GetUtcNow() && ServerClock.GetUtcNow() < WarEnd; }
    }

    /// <summary>
    /// The continent's area in map coordinates.
    /// </summary>
    [Transient]
    public Rectangle BoundingBox
    {
        get
        {
            Rectangle rect = new Rectangle();
            rect.X = OffsetX * WorldMap.Current.CONTINENT_TILE_WIDTH;
            rect.Y = OffsetY * WorldMap.Current.CONTINENT_TILE_HEIGHT;
            rect.Width = WorldMap.Current.CONTINENT_TILE_WIDTH;
            rect.Height = WorldMap.Current.CONTINENT_TILE_HEIGHT;
            return rect;
        }
    }

    public Vector2 ToGlobal(Vector2 local)
    {
        return new Vector2(local.x + OffsetX * WorldMap.Current.CONTINENT_TILE_WIDTH, local.y + OffsetY * WorldMap.Current.CONTINENT_TILE_HEIGHT);
    }

    public Vector2 ToLocal(Vector2 global)
    {
        return new Vector2(global.x - OffsetX * WorldMap.Current.CONTINENT_TILE_WIDTH, global.y - OffsetY * WorldMap.Current.CONTINENT_TILE_HEIGHT);
    }

    /// <summary>
    /// Display coordinates are map coordinates in display units (MapCellWidth by MapCellHeight
    /// per tile).
    /// </summary>
    public Vector2 ToDisplayLocation(Vector2 local)
    {
        Vector2 global = ToGlobal(local);
        return new Vector2(global.x * WorldMap.Current.MapCellWidth, global.y * WorldMap.Current.MapCellHeight);
    }

    /// <summary>
    /// Turns display coordinates back into the continent's own tiles.
    /// </summary>
    public Vector2 ToMapLocation(Vector2 display)
    {
        return ToLocal(new Vector2(display.x / WorldMap.Current.MapCellWidth, display.y / WorldMap.Current.MapCellHeight));
    }

    public Vector2 fgj(Vector2 local)
    {
        return ToGlobal(local);
    }

    public Vector2 GetMapCellCenterMapLocation(Vector2 center)
    {
        return ToGlobal(center);
    }

    /// <summary>
    /// MapCell.MAP_AREA_* flags of a tile: homeland or foreign land for the player, temple, and
    /// what the continent's regions add there.
    /// </summary>
    public int GetContinentFlagsByLocation(int x, int y, Player player)
    {
        int flags = player != null && player.ContinentId == ffu ? SH.Model.MapCell.MAP_AREA_HOMELAND : SH.Model.MapCell.MAP_AREA_FOREIGN_LAND;
        Rectangle temple = WorldMap.Current.GetMapCellSectionTempleLocation(x / WorldMap.Current.SECTION_TILE_WIDTH, y / WorldMap.Current.SECTION_TILE_HEIGHT);
        if (temple.Contains(x, y))
            flags |= SH.Model.MapCell.MAP_AREA_TEMPLE;
        if (IsCurrentlyOpenForWar)
            flags |= SH.Model.MapCell.MAP_AREA_WARZONE;
        if (Region != null)
            flags |= Region.GetRegionByLocation(x, y).MiscFlags;
        return flags;
    }

    /// <summary>
    /// The id of the continent a cell or entity id starts with: the longest registered continent
    /// id that prefixes it, else the part before the first digit.
    /// </summary>
    public static string GetContinentIDFromName(string name)
    {
        string result = null;
        if (ContinentRegistry.Current != null && ContinentRegistry.Current.iga != null)
        {
            foreach (Continent continent in ContinentRegistry.Current.iga)
            {
                if (name.StartsWith(continent.ffu, StringComparison.Ordinal) && (result == null || continent.ffu.Length > result.Length))
                    result = continent.ffu;
            }
        }
        if (result == null)
        {
            int i = 0;
            while (i < name.Length && !char.IsDigit(name[i]))
                i++;
            result = name.Substring(0, i);
        }
        return result;
    }
}
