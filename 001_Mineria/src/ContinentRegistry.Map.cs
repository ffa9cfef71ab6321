using System;
using fastJSON;
using Mineria.Data;

public sealed partial class ContinentRegistry
{
    [SerializedName("L")]
    public int MaxControlSections = 3;

    /// <summary>
    /// The faction holding each section, [section x][section y], 0 for none.
    /// </summary>
    [SerializedName("M")]
    public int[][] SectionFactions;

    // The sizes under the names the map code reads them by.
    [Transient] public int ContinentWidth { get { return CONTINENT_TILE_WIDTH; } }
    [Transient] public int ContinentHeight { get { return CONTINENT_TILE_HEIGHT; } }
    [Transient] public int serverWidth { get { return CONTINENT_TILE_WIDTH; } }
    [Transient] public int serverHeight { get { return CONTINENT_TILE_HEIGHT; } }
    [Transient] public int SectionTileWidth { get { return SECTION_TILE_WIDTH; } }
    [Transient] public int SectionTileHeight { get { return SECTION_TILE_HEIGHT; } }
    [Transient] public int SectionCellWidth { get { return SECTION_TILE_WIDTH; } }
    [Transient] public int SectionCellHeight { get { return SECTION_TILE_HEIGHT; } }
    [Transient] public Continent[] continentConfigs { get { return iga; } }

    /// <summary>
    /// The continent that is the world map itself.
    /// </summary>
    [Transient]
    public Continent MapContinent
    {
        get { return iga == null ? null : Array.Find(iga, c => c.IsWorldMap); }
    }

    /// <summary>
    /// The middle of the default continent, in map tiles.
    /// </summary>
    [Transient] public int DefaultX { get { return Default == null ? 0 : Default.OffsetX * CONTINENT_TILE_WIDTH + CONTINENT_TILE_WIDTH / 2; } }
    [Transient] public int DefaultY { get { return Default == null ? 0 : Default.OffsetY * CONTINENT_TILE_HEIGHT + CONTINENT_TILE_HEIGHT / 2; } }

    /// <summary>
    /// The continent holding the map tile, or null.
    /// </summary>
    public Continent FindContinentAt(int x, int y)
    {
        return iga == null ? null : Array.Find(iga, c => c.BoundingBox.Contains(x, y));
    }

    public Continent klk(int x, int y)
    {
        return GetContinent(x, y);
    }

    public Continent igr(string cityId)
    {
        return FindContinent(cityId);
    }

    /// <summary>
    /// The continent of a temple cell, which holds the king's temple shown over it.
    /// </summary>
    public Continent GetTempleInfo(string cityId)
    {
        return FindContinent(cityId);
    }

    public bool IsSystemArea(int x, int y)
    {
        Continent continent = FindContinentAt(x, y);
        return continent != null && continent.IsSystemContinent;
    }

    /// <summary>
    /// True on a temple tile of a continent.
    /// </summary>
    public bool klj(int x, int y)
    {
        return GetMapCellSectionTempleLocation(x / SECTION_TILE_WIDTH, y / SECTION_TILE_HEIGHT).Contains(x, y);
    }

    /// <summary>
    /// True within border tiles of a continent's edge.
    /// </summary>
    public bool klq(int x, int y, int border)
    {
        return x < border || y < border || x >= CONTINENT_TILE_WIDTH - border || y >= CONTINENT_TILE_HEIGHT - border;
    }

    public int GetZoneLevel(int sectionX, int sectionY)
    {
        return GetMapCellSectionTempleLevel(sectionX, sectionY);
    }

    public int GetSectionType(int sectionX, int sectionY)
    {
        return GetMapCellSectionTempleLevel(sectionX, sectionY);
    }

    public int GetSectionFaction(int sectionX, int sectionY)
    {
        return SectionFactions != null && 0 <= sectionX && sectionX < SectionFactions.Length && SectionFactions[sectionX] != null && 0 <= sectionY && sectionY < SectionFactions[sectionX].Length ? SectionFactions[sectionX][sectionY] : 0;
    }

    public string GetLordTitle(int sectionX, int sectionY)
    {
        return GetFortTitle(GetMapCellSectionTempleLevel(sectionX, sectionY));
    }

    public int GetConquerProtectedTimeSpan(int sectionX, int sectionY, int faction)
    {
        return GetContestPeriodBySection(sectionX, sectionY, faction);
    }

    /// <summary>
    /// The title of the lord of a temple of the level.
    /// </summary>
    public static string GetFortTitle(int level)
    {
        return Localization.Get(string.Format("FortTitle{0}", level));
    }

    /// <summary>
    /// The province number of a temple of the level.
    /// </summary>
    public static int klr(int level)
    {
        return level;
    }
}
