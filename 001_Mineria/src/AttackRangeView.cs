using SH.GUI.Control;
using SH.Model;
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

/// <span class="code-summary">Instance of an attack range display of a cell in the combat grid.</span>
public sealed class AttackRangeView : DisposableObject
{
    private AttackRange attackRange;
    private bool visible;
    private MapCell targetCell;

    /// <span class="code-summary">Instantiate a new range object.</span>
    public AttackRangeView(Transform parent)
    {
        attackRange = ReferenceUtil.LoadPrefab(StringTable.Get2(1990712270)).GetComponent<AttackRange>();
        attackRange.transform.parent = parent;
        // Starts hidden. It shows only after SetVisible(true) and once a non-null target cell is
        // set.
        SetVisible(false);
    }

    /// <span class="code-summary">Get the game object hosting the range indicator, if available</span>
    /// <returns>The game object.</returns>
    public GameObject GetRangeObject()
    {
        return attackRange.gameObject;
    }

    /// <span class="code-summary">Determines whether this instance is valid.</span>
    /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
    public bool GetVisible()
    {
        return visible;
    }

    /// <span class="code-summary">Configure the range object as valid or not. The range object will not display unless the object is valid.</span>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetVisible(bool value)
    {
        visible = value;
        // Any change to visibility or target rebuilds the tile map from scratch.
        Refresh();
    }

    /// <span class="code-summary">Gets the cell location where the center of the attack range indicator is.</span>
    public MapCell GetTargetCell()
    {
        return targetCell;
    }

    /// <span class="code-summary">Sets a new cell location where the attack range indicator will appear.</span>
    public void SetTargetCell(MapCell value)
    {
        targetCell = value;
        Refresh();
    }

    protected override void _DisposeInternal()
    {
        // The tile map is released through DestroySafely and the field is reset.
        ReferenceUtil.DestroyAndClear<TileMap>(ref attackRange.Tiles);
    }

    /// <summary>
    /// The range is centred on the cell's footprint by offsetting half of Info.bjz tiles on x and
    /// z. For example, a bjz of 2 with a TileSize of 1 shifts it by 1. The y value of 0.01 lifts it
    /// just above the tile plane.
    /// </summary>
    private void Refresh()
    {
        // Always delete whatever we've already got.
        ReferenceUtil.DestroyAndClear<TileMap>(ref attackRange.Tiles);

        // If we're attempting to show something.
        if (visible && targetCell != null)
        {
            // Turn on the GameObject if it's been disabled.
            attackRange.gameObject.SetActive(true);

            // Set the GameObject's location appropriately.
            attackRange.transform.localPosition = CoordinateConverter.TileToWorld(targetCell.MapLocation) + new Vector3(targetCell.Info.bjz * 0.5f * CoordinateConverter.TileSize, 0.01f, targetCell.Info.bjz * 0.5f * CoordinateConverter.TileSize);

            // Create the 5x5 tile map.
            attackRange.Tiles = new TileMap(attackRange.transform, attackRange.Grid, 3, 4, 5, 5, CoordinateConverter.TileSize, CoordinateConverter.TileSize);

            // Check the neighbouring cells horizontally.
            for (int i = -1; i <= 1; i++)
            {
                // Check the neighbouring cells vertically.
                for (int j = -1; j <= 1; j++)
                {
                    // Look up the neighbouring cell.
                    MapCell cell = MapViewCache.Instance.FindCellInContinent(targetCell.Continent, new Vector2(targetCell.X + i, targetCell.Y + j));
                    // Cells not found in the cache come back null and are skipped.
                    if (cell != null)
                    {
                        // Only type-1 cells that do not belong to the player's main city mark
                        // tiles.
                        if (cell.Type == 1 && cell.CityID != Player.Current.MainCity.bua)
                        {
                            // Each qualifying neighbour marks the 3x3 around itself. Because i and
                            // k each range over -1 to 1, the indices run from 0 to 4; for example,
                            // i = -1 and k = -1 give 0.
                            for (int k = -1; k <= 1; k++)
                            {
                                for (int l = -1; l <= 1; l++)
                                {
                                    // Since we start with a 3x3 grid in the middle of the 5x5
                                    // grid, we need to add two to get the offset right.
                                    if (attackRange.Tiles.Tiles[i + k + 2, j + l + 2] == null)
                                    {
                                        // Only empty slots are filled, so overlapping marks from
                                        // different neighbours are set only once.
                                        attackRange.Tiles.Tiles[i + k + 2, j + l + 2] = 
                                        new Mineria.GUI.Tile()
                                        {
                                            TileID = 3
                                        };
                                    }                     
                                }
                            }
                        }
                    }
                }
            }

            // Update the tile map.
            attackRange.Tiles.UpdateTileMap();

            // Finally assign the tile map's local position
            attackRange.Tiles.TileObject.transform.localPosition = Vector3.zero;
        }
        else
        {
            // Turn off the GameObject if it's been enabled.
            attackRange.gameObject.SetActive(false);
        }
    }
}
