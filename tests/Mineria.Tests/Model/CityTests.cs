/*
 * Each test builds a fresh city through NewCity, which replaces the GameConfig, ItemDatabase,
 * BuildingDatabase, GameCatalog and Player singletons. It then adds buildings with Add and moves
 * time by passing instants after T0 into Harvest, StartLevelUpgrade and ProcessTimers. Results are
 * read back from city totals and building state.
 */
using System;
using Mineria.GUI;
using SH.Model;
using UnityEngine;
using Xunit;

/// <summary>
/// The city rules as PlayerCity and Building compute them, on a small database: a city hall
/// (kind 0), a crystal mine (kind 1), a crystal store (kind 3) and a barracks (kind 7).
/// </summary>
[Collection("Unity")]
public class CityTests
{
    public CityTests()
    {
        // The city reports refusals through MessageBox, which needs a dialog container.
        UIDialog.ClearAllDialogs();
        GameObject container = new GameObject("dialogs");
        container.transform.parent = new GameObject("ui").AddComponent<UIRoot>().transform;
        DialogRoot.SetContainer(container);
    }

    /// <summary>
    /// Every building added by Add was last harvested at this instant, so the harvest times below
    /// are measured from it.
    /// </summary>
    static readonly DateTime T0 = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// A missing cost becomes an empty ResourceCost, so Cost is never null for the code under test.
    /// </summary>
    static RecordRange Record(long kind, long level, int category, long amount, long capacity, long storage, ResourceCost cost)
    {
        return new RecordRange { Id = kind, Level = level, Category = category, Amount = amount, Capacity = capacity, Storage = storage, Cost = cost ?? new ResourceCost(), Building = new UnitStats { HealthRaw = 100000, SpriteWidth = 2 } };
    }

    /// <summary>
    /// Array.Resize makes a new array, so it is assigned back to BuildingsArray; otherwise the city
    /// would keep the old one without the building.
    /// </summary>
    static Building Add(PlayerCity city, long id, long kind, long level, int x)
    {
        Building building = new Building { BuildingId = id, BuildingKind = kind, Level = level, State = 1, X = x, Y = 0, LastHarvest = T0 };
        Building[] buildings = city.BuildingsArray;
        Array.Resize(ref buildings, buildings.Length + 1);
        buildings[buildings.Length - 1] = building;
        city.BuildingsArray = buildings;
        return building;
    }

    static PlayerCity NewCity()
    {
        // The test below expects 10 gems for 50 missing crystal and 2 more for 120 s, which
        // matches TimeCost's one gem per 60 s.
        GameConfig.Current = new GameConfig { CrystalRestoreCost = new long[][] { new long[] { 100, 10 } } };
        ItemDatabase.Current = new ItemDatabase { TimeCost = new long[][] { new long[] { 60, 1 } } };
        // Each row's position is the building kind, so the empty rows keep kinds 3 and 7 at their
        // indexes. Within a row, levels run in order. The mine makes 360 an hour and holds 100.
        // The store holds 150 at level 1 and 300 at level 2. The barracks can hold 10 units in
        // training.
        BuildingDatabase.Current = new BuildingDatabase
        {
            Buildings = new RecordRange[][]
            {
                new[] { Record(0, 1, 0, 0, 0, 0, null), Record(0, 2, 0, 0, 0, 0, null) },
                new[] { Record(1, 1, 1, 360, 100, 0, null) },
                new RecordRange[0],
                new[] { Record(3, 1, 0, 0, 150, 150, null), Record(3, 2, 0, 0, 300, 300, new ResourceCost { Crystal = 50, Time = 60, RequiredKind = 0, RequiredLevel = 2 }) },
                new RecordRange[0], new RecordRange[0], new RecordRange[0],
                new[] { Record(7, 1, 2, 2, 10, 0, null) },
            }
        };
        // Troop type 0 costs 5 crystal and 30 s for each unit.
        GameCatalog.Current = new GameCatalog { Troops = new GridCell[][] { new[] { new GridCell { TypeId = 0, Cost = new ResourceCost { Crystal = 5, Time = 30 } } } } };
        PlayerCity city = new PlayerCity();
        city.mode = PlayerCity.CityMode.Normal;
        Player.Current = new Player { UserID = "p1", MainCity = city, Gem = 0 };
        return city;
    }

    [Fact]
    public void ProductionAccumulatesHourlyUpToCapacityAndHarvestStopsAtStorage()
    {
        PlayerCity city = NewCity();
        Add(city, 1, 0, 1, 0);
        Building mine = Add(city, 2, 1, 1, 4);
        Add(city, 3, 3, 1, 8);

        mine.Harvest(T0.AddMinutes(10));
        // 360 an hour for 10 minutes makes 60.
        Assert.Equal(60L, city.Crystal);

        // Two hours make 720 but the mine holds 100, and the store has room for 90 more.
        mine.Harvest(T0.AddMinutes(10).AddHours(2));
        // 60 plus the 90 the store still has room for makes 150, so the rest is not added.
        Assert.Equal(150L, city.Crystal);
        Assert.Equal(150L, city.CrystalStorage);
    }

    [Fact]
    public void UpgradeNeedsTheRequiredBuildingThenChargesAndFinishesOnTime()
    {
        PlayerCity city = NewCity();
        Building hall = Add(city, 1, 0, 1, 0);
        Building store = Add(city, 3, 3, 1, 8);
        city.Crystal = 100;

        // The hall is only level 1, so the upgrade is refused: the state stays 1 and no crystal is
        // taken.
        store.StartLevelUpgrade(Player.Current, T0, false);
        Assert.Equal(1L, store.State);
        Assert.Equal(100L, city.Crystal);

        hall.Level = 2;
        store.StartLevelUpgrade(Player.Current, T0, false);
        Assert.Equal(0L, store.State);
        // The upgrade takes 50 of the 100 crystal and sets the state to 0 until it is ready 60 s
        // later.
        Assert.Equal(50L, city.Crystal);
        Assert.Equal(T0.AddSeconds(60), store.UpgradeReady);

        // At 30 s the level is still 1; only a timer run after the ready time raises it.
        store.ProcessTimers(T0.AddSeconds(30));
        Assert.Equal(1L, store.Level);
        store.ProcessTimers(T0.AddSeconds(61));
        Assert.Equal(2L, store.Level);
        Assert.Equal(300L, city.CrystalStorage);
    }

    [Fact]
    public void TrainingQueueChargesLimitsAndHandsOverWholeUnits()
    {
        PlayerCity city = NewCity();
        Add(city, 1, 0, 1, 0);
        Add(city, 3, 3, 1, 8);
        Building barracks = Add(city, 7, 7, 1, 12);
        city.Crystal = 100;

        Assert.True(barracks.QueueTroops(new Troop { Type = 0, Amount = 4 }, T0));
        // 4 units at 5 crystal take 20 of 100, and 4 at 30 s make 120 s.
        Assert.Equal(80L, city.Crystal);
        Assert.Equal(TimeSpan.FromSeconds(120), barracks.TotalTrainingTime);
        // Capacity is 10 units.
        Assert.False(barracks.QueueTroops(new Troop { Type = 0, Amount = 7 }, T0));

        // At 75 s two whole units are done. The third's half-finished 15 s stay in the queue,
        // leaving 120 − 75 = 45 s for 2 units.
        barracks.ProcessTimers(T0.AddSeconds(75));
        Assert.Equal(2L, Troop.GetTroopCountByType(city.troops, 0));
        Assert.Equal(2L, barracks.TotalTroopsInTraining);
        Assert.Equal(TimeSpan.FromSeconds(45), barracks.TotalTrainingTime);
    }

    [Fact]
    public void MissingResourcesArePricedOnTheRestoreCurve()
    {
        PlayerCity city = NewCity();
        Add(city, 1, 0, 1, 0);
        Add(city, 3, 3, 1, 8);
        city.Crystal = 40;

        ResourceCost cost = new ResourceCost { Crystal = 90, Time = 120 };
        // 90 needed less 40 held leaves 50 missing.
        Assert.Equal(50L, cost.GetMissingResources(city).Crystal);
        Assert.Equal(10.0, cost.GetMissingResourceGemCost(city));
        // 10 gems for the missing crystal plus 2 for 120 s of time.
        Assert.Equal(12.0, cost.GetGemCost(city));
    }

    [Fact]
    public void ResearchNeedsItsPrerequisitesAndAFreeSlot()
    {
        Technology[] techs = { new Technology { Index = 0, Level = 2 }, new Technology { Index = 1, Level = 0 } };
        TechRequirement[] needs = { new TechRequirement { gdk = 0, gdl = 3 } };
        // The single requirement fails with tech 0 at level 2 and passes once it reaches 3.
        Assert.False(Technology.AreRequirementsMet(techs, needs));
        techs[0].Level = 3;
        Assert.True(Technology.AreRequirementsMet(techs, needs));

        Assert.True(Technology.HasFreeResearchSlot(techs));
        techs[1].State = 1;
        // Once one tech is in State 1, no research slot is free.
        Assert.False(Technology.HasFreeResearchSlot(techs));
    }
}
