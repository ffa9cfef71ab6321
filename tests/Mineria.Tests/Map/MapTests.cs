/*
 * Covers three map features. WayPoint times a route through temples, the MapView sector cache
 * feeds VisualBlock, and MapCellView picks a prefab, label colour and sprite index from the lord's
 * faction. The tests set global Current singletons directly. The "Unity" collection keeps them
 * from running in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;
using Xunit;

[Collection("Unity")]
public class MapTests
{
    /// <summary>
    /// A fixed start lets route times be compared as offsets in seconds.
    /// </summary>
    static readonly DateTime Now = new DateTime(2024, 1, 1, 12, 0, 0);

    [Fact]
    public void ARouteCrossesATempleOnTheWayAtItsOwnSpeedAndIgnoresOneBesideIt()
    {
        // Leaving speed 2 outside, 1 inside a temple from x 10 to 20: in at 5 s, out at 15 s, there at 20 s.
        var temples = new List<Rectangle> { new Rectangle { X = 10, Y = -5, Width = 10, Height = 10 } };
        bool crossed;
        List<WayPoint> route = WayPoint.CalculateWayPoints(new PointF(0, 0), new PointF(30, 0), temples, Now, 2f, 1f, 0f, out crossed);
        Assert.True(crossed);
        Assert.Equal(new double[] { 0, 5, 15, 20 }, route.Select(w => (w.Time - Now).TotalSeconds).ToArray());
        Assert.Equal(new float[] { 0, 10, 20, 30 }, route.Select(w => w.Position.X).ToArray());
        // Starting on the temple's edge gives no second point at the start.
        route = WayPoint.CalculateWayPoints(new PointF(10, 0), new PointF(30, 0), temples, Now, 2f, 1f, 0f, out crossed);
        // The first leg is inside the temple: 10 units at speed 1 takes 10 s, then 10 units at
        // speed 2 takes 5 s, so the times are 0, 10 and 15.
        Assert.Equal(new double[] { 0, 10, 15 }, route.Select(w => (w.Time - Now).TotalSeconds).ToArray());

        // A temple beside the way is ignored, and the stop time is a minimum.
        temples[0].Y = 5;
        // The temple now spans y 5 to 15 and misses the path. The free run of 30 units at speed 2
        // takes 15 s, but the stop time of 60 s sets the duration.
        route = WayPoint.CalculateWayPoints(new PointF(0, 0), new PointF(30, 0), temples, Now, 2f, 1f, 60f, out crossed);
        Assert.False(crossed);
        Assert.Equal(2, route.Count);
        Assert.Equal(TimeSpan.FromSeconds(60), WayPoint.GetDuration(route));
    }

    [Fact]
    public void ABlockStartsFromTheStoredSectorAndTakesInBigCellsOfItsNeighbours()
    {
        Continent continent = new Continent { ffu = "K", IsWorldMap = false };
        ContinentRegistry.Current = new ContinentRegistry { iga = new[] { continent } };
        // Type 5 cells are 4×4.
        BuildingDatabase.Current = new BuildingDatabase { Buildings = new RecordRange[6][] };
        TileTable.Current = new TileTable { Tiles = new MapTileInfo[6][] };
        TileTable.Current.Tiles[5] = new[] { new MapTileInfo { typeId = 5, size = 4, level = 1 } };
        // Clears sectors stored by earlier tests so that only this sector feeds the blocks.
        MapView.WipeCache();
        // A 4×4 cell at (30, 30) lies in sector (0, 0) and reaches into (1, 1); one at (10, 10) does not.
        MapSector sector = new MapSector { SectorX = 0, SectorY = 0, Parent = continent };
        sector.MapCellsArray = new[] { MapCell.Create(5, 30, 30, 1, "K"), MapCell.Create(5, 10, 10, 1, "K") };
        MapView.Store(sector, DateTime.UtcNow);

        VisualBlock own = VisualBlock.Create(continent, 0, 0);
        Assert.Equal(2, own.Block.CellCache.Items.Count());
        Assert.Equal(new[] { 30 }, VisualBlock.Create(continent, 1, 1).Block.CellCache.Items.Select(c => c.X).ToArray());
        // The stored copy is not the shown one: a change to the block leaves the cache alone.
        own.Block.MapCellsArray = new MapCell[0];
        // A freshly created block still gets both cells from the cache.
        Assert.Equal(2, VisualBlock.Create(continent, 0, 0).Block.CellCache.Items.Count());

        MapView.WipeCache();
        Assert.Empty(VisualBlock.Create(continent, 0, 0).Block.CellCache.Items);
    }

    [Fact]
    public void ACityShowsItsLordsNameInTheFactionsLookAndTheOwnersColour()
    {
        // Writes a prefab file under Resources.Root for the view to load by path; the finally
        // block removes the directory again.
        string dir = Path.Combine(Resources.Root, "MapCellViewTests");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "City.prefab"), "City\n");
        try
        {
            Continent continent = new Continent { ffu = "K", IsWorldMap = false };
            ContinentRegistry.Current = new ContinentRegistry { iga = new[] { continent } };
            BuildingDatabase.Current = new BuildingDatabase { Buildings = new RecordRange[2][] };
            TileTable.Current = new TileTable { Tiles = new MapTileInfo[2][] };
            TileTable.Current.Tiles[1] = new[] { new MapTileInfo { typeId = 1, size = 2, level = 1, tileVisual = new ArmyRenderData { PrefabPath = "MapCellViewTests/City" } } };
            GameConfig.Current = new GameConfig();
            // The player is the lord's own user in the same faction, so this is the own-city case.
            Player.Current = new Player { UserID = "K1", Faction = 2, ContinentId = "K" };
            MapCell cell = MapCell.Create(1, 10, 10, 1, "K");
            cell.Lord = new LordInfo { UserID = "K1", Name = "Lord", Faction = 2 };

            MapCellView view = new MapCellView(cell, new GameObject("map").transform);
            GameObject label = view.GetCellObject().GetComponentInChildren<TextMesh>().gameObject;
            Assert.Equal(cell.Lord.NameWithShortCode, label.GetComponent<TextMesh>().text);
            Assert.Equal(DialogRoot.Green(), label.GetComponent<TextMesh>().color);
            // The sprite index follows the lord's faction, 2 here and 1 for the foreign lord
            // below.
            Assert.Equal(2, label.GetComponent<Mineria.GUI.UISpriteArray>().Index);
            view.Dispose();

            // Another faction's city loads the prefab's variant and its name shows red.
            File.WriteAllText(Path.Combine(dir, "City" + StringTable.Get2(1990628973) + ".prefab"), "Foreign\n");
            cell.Lord = new LordInfo { UserID = "K2", Name = "Other", Faction = 1 };
            view = new MapCellView(cell, new GameObject("map").transform);
            // The loaded object is named after the variant prefab.
            Assert.StartsWith("City" + StringTable.Get2(1990628973), view.GetCellObject().name);
            Assert.Equal(DialogRoot.Red(), view.GetCellObject().GetComponentInChildren<TextMesh>().color);
            Assert.Equal(1, view.GetCellObject().GetComponentInChildren<Mineria.GUI.UISpriteArray>().Index);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
