using fastJSON;
using Mineria.Data;

/// <summary>
/// The areas of a continent that carry extra MapCell.MAP_AREA_* flags (walls, war zones):
/// rectangles with their flags, the first that holds a tile wins.
/// </summary>
public sealed class ContinentRegion
{
    [SerializedName("A")]
    public long[][] Areas;

    [SerializedName("B")]
    public int MiscFlags;

    /// <summary>
    /// The region of the tile: Areas holds [x, y, width, height, flags]; a tile in none gives an
    /// empty region.
    /// </summary>
    public ContinentRegion GetRegionByLocation(int x, int y)
    {
        ContinentRegion region = new ContinentRegion();
        if (Areas != null)
        {
            foreach (long[] area in Areas)
            {
                if (area[0] <= x && x < area[0] + area[2] && area[1] <= y && y < area[1] + area[3])
                {
                    region.MiscFlags = (int)area[4];
                    break;
                }
            }
        }
        return region;
    }
}
