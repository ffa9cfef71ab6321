/*
 * Picks a TileStyle for a Rectangle area and rolls a byte variant for each tile coordinate.
 */
using Mineria.Data;
public interface IMapTile {
    TileStyle GetTileStyle(Rectangle area);
    byte RollTileVariant(int x, int y);
}
