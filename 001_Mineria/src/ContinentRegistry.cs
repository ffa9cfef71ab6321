using System;
using fastJSON;
using Mineria.Data;
using SH.Model;

/// <summary>
/// The world as the server sends it at connection, kept on disk between runs (ifz is its
/// version): the continents (iga) laid out on a grid, each CONTINENT_TILE_WIDTH by
/// CONTINENT_TILE_HEIGHT tiles, cut into sections of SECTION_TILE_WIDTH by SECTION_TILE_HEIGHT
/// tiles with a temple of TempleSize tiles at each section's centre. Temples are level 4 in the
/// central section, one less per ring out, at least 1. WorldMap.Current is this registry.
/// </summary>
public sealed partial class ContinentRegistry
{
    [SerializedName("A")]
    public string ifz;

    [SerializedName("B")]
    public Continent[] iga;

    [SerializedName("C")]
    public int CONTINENT_TILE_WIDTH = 512;

    [SerializedName("D")]
    public int CONTINENT_TILE_HEIGHT = 512;

    [SerializedName("E")]
    public int SECTION_TILE_WIDTH = 64;

    [SerializedName("F")]
    public int SECTION_TILE_HEIGHT = 64;

    [SerializedName("G")]
    public int TempleSize = 4;

    [SerializedName("H")]
    public float MapCellWidth = 1f;

    [SerializedName("I")]
    public float MapCellHeight = 1f;

    /// <summary>
    /// Seconds a temple stays contested after it changes hands, by temple level.
    /// </summary>
    [SerializedName("J")]
    public int[] ContestPeriods;

    /// <summary>
    /// The host of the game's web API (the maintenance status page).
    /// </summary>
    [SerializedName("K")]
    public string ApiHost;

    /// <summary>
    /// The continent of a player outside the world (none, or in the tutorial): the server's
    /// choice, kept with the list, and replaced from the cached setting when there is no player.
    /// </summary>
    [SerializedName("Z")]
    public Continent Default;

    [Transient] public Continent[] Continents { get { return iga; } }
    [Transient] public int ContinentSectionWidth { get { return CONTINENT_TILE_WIDTH / SECTION_TILE_WIDTH; } }
    [Transient] public int ContinentSectionHeight { get { return CONTINENT_TILE_HEIGHT / SECTION_TILE_HEIGHT; } }

    [Transient]
    static ContinentRegistry s_instance = null;

    public static ContinentRegistry Current
    {
        get
        {
            if (s_instance == null)
                s_instance = StorageHelper.ReadFromPersistent<ContinentRegistry>(@"V5/ContinentRegistry");
            return s_instance;
        }
        set
        {
            if (value != null)
            {
                s_instance = value;
                StorageHelper.SaveToPersistent<ContinentRegistry>(s_instance, @"V5/ContinentRegistry");
            }
        }
    }

    /// <summary>
    /// The continent with the id, or null.
    /// </summary>
    public Continent GetContinent(string id)
    {
        return iga == null || id == null ? null : Array.Find(iga, c => c.ffu == id);
    }

    public Continent FindById(string id)
    {
        return FindContinent(id);
    }

    /// <summary>
    /// The continent a cell, city or entity id belongs to.
    /// </summary>
    public Continent FindContinent(string name)
    {
        return string.IsNullOrEmpty(name) ? null : GetContinent(Continent.GetContinentIDFromName(name));
    }

    public Continent GetContinentForEntity(string id)
    {
        return FindContinent(id);
    }

    public Continent GetContinentByMapCellID(string id)
    {
        return FindContinent(id);
    }

    public Continent GetMiscCity(string cityId)
    {
        return FindContinent(cityId);
    }

    /// <summary>
    /// The continent at display coordinates, or null outside every continent.
    /// </summary>
    public Continent GetContinent(int x, int y)
    {
        long mapX = (long)(x / MapCellWidth);
        long mapY = (long)(y / MapCellHeight);
        return iga == null ? null : Array.Find(iga, c => c.BoundingBox.Contains(mapX, mapY));
    }

    /// <summary>
    /// The temple of a section, in the continent's tiles.
    /// </summary>
    public Rectangle GetMapCellSectionTempleLocation(int sectionX, int sectionY)
    {
        Rectangle rect = new Rectangle();
        rect.X = sectionX * SECTION_TILE_WIDTH + (SECTION_TILE_WIDTH - TempleSize) / 2;
        rect.Y = sectionY * SECTION_TILE_HEIGHT + (SECTION_TILE_HEIGHT - TempleSize) / 2;
        rect.Width = TempleSize;
        rect.Height = TempleSize;
        return rect;
    }

    public int GetMapCellSectionTempleLevel(int sectionX, int sectionY)
    {
        int ring = Math.Max(Math.Abs(sectionX - ContinentSectionWidth / 2), Math.Abs(sectionY - ContinentSectionHeight / 2));
        return Math.Max(1, 4 - ring);
    }

    private Point TempleCorner(int dx, int dy)
    {
        Rectangle rect = GetMapCellSectionTempleLocation(ContinentSectionWidth / 2 + dx, ContinentSectionHeight / 2 + dy);
        return new Point(rect.X, rect.Y);
    }

    public Point GetMapCellSectionLDTempleLocation()
    {
        return TempleCorner(-1, 1);
    }

    public Point GetMapCellSectionRDTempleLocation()
    {
        return TempleCorner(1, 1);
    }

    public Point GetMapCellSectionLUTempleLocation()
    {
        return TempleCorner(-1, -1);
    }

    public Point GetMapCellSectionRUTempleLocation()
    {
        return TempleCorner(1, -1);
    }

    public int GetContestPeriodBySection(int sectionX, int sectionY, int faction)
    {
        int level = GetMapCellSectionTempleLevel(sectionX, sectionY);
        return ContestPeriods != null && level < ContestPeriods.Length ? ContestPeriods[level] : 0;
    }

    /// <summary>
    /// True where display coordinates fall inside a temple, which holds no cells.
    /// </summary>
    public bool IsDisplayMapCoordsEmpty(int x, int y)
    {
        int tileX = (int)(x / MapCellWidth) % CONTINENT_TILE_WIDTH;
        int tileY = (int)(y / MapCellHeight) % CONTINENT_TILE_HEIGHT;
        return GetMapCellSectionTempleLocation(tileX / SECTION_TILE_WIDTH, tileY / SECTION_TILE_HEIGHT).Contains(tileX, tileY);
    }

    /// <summary>
    /// The cell at map coordinates: the temple when they fall inside one, else the single tile.
    /// </summary>
    public MapCell GetMapCellByDisplayCoords(int x, int y)
    {
        Continent continent = GetContinent((int)(x * MapCellWidth), (int)(y * MapCellHeight));
        string id = continent == null ? string.Empty : continent.ffu;
        int tileX = x % CONTINENT_TILE_WIDTH;
        int tileY = y % CONTINENT_TILE_HEIGHT;
        int sectionX = tileX / SECTION_TILE_WIDTH;
        int sectionY = tileY / SECTION_TILE_HEIGHT;
        Rectangle temple = GetMapCellSectionTempleLocation(sectionX, sectionY);
        if (temple.Contains(tileX, tileY))
            return MapCell.Create(MapCell.MAP_CELL_TYPE_TEMPLE, (int)temple.X, (int)temple.Y, GetMapCellSectionTempleLevel(sectionX, sectionY), id);
        return MapCell.Create(0, tileX, tileY, 1, id);
    }
}
