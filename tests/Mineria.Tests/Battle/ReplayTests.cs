/*
 * Builds a BattleContext whose cell provider hands back one GridCell for every request. It turns
 * two deploy commands into a JSON record and starts the engine on it with seed 7. It then calls
 * OnUpdate by hand until the completion callback fires, giving up after 1000 ticks. Units are
 * gathered from the engine's CollectionChanged events as they appear, so the test can check that
 * some unit took damage during the fight and see which team still has units at the end.
 */
using System.Collections.Generic;
using Mineria.Data;
using Xunit;

/// <summary>
/// A stored record played through BattleContext: two troops of one kind meet, shoot and one side
/// is left.
/// </summary>
[Collection("Unity")]
public class ReplayTests
{
    /// <summary>
    /// Ignores the type and level asked for and always returns the same cell, so every deployed
    /// troop gets these stats.
    /// </summary>
    sealed class Cells : ICellProvider
    {
        public GridCell Cell;
        public GridCell GetCell(int type, int level) { return Cell; }
    }

    /// <summary>
    /// Serialises one troop command; only amount, team and x vary between the two sides, and the
    /// other arguments are fixed.
    /// </summary>
    static string Deploy(int amount, int team, int x)
    {
        return MineriaExtensions.ToJson(BattleCommandParser.CreateTroopCommand(1, 0, amount, team, x, 0));
    }

    [Fact]
    public void RecordedTroopsFightUntilOneSideIsLeft()
    {
        // The battle may last the config's training time.
        GameConfig.Current = new GameConfig();
        UnitStats stats = new UnitStats { HealthRaw = 100000, AttackRaw = 20000, AttackInterval = 1000, Range = 2, UnitLevel = 2, SlotCount = 1 };
        Cells cells = new Cells { Cell = new GridCell { TypeId = 1, Stats = stats, ViewInfo = new ArmyRenderData(), Power = 10 } };
        BattleContext context = new BattleContext(20, 20, 5, new ResourceStock(), BattleSettings.Current, cells, null, cells, null, 10, 0, 1f);
        // Two attackers against one defender, both deployed at the start.
        string record = fastJSON.JSON.ToJson(new BattleEngine.Command[] {
            new BattleEngine.Command { Time = 0, Text = Deploy(2, 1, -3) },
            new BattleEngine.Command { Time = 0, Text = Deploy(1, 2, 3) } });
        bool completed = false;
        context.Engine.SetCompletedCallback(() => completed = true);
        List<IArmyUnit> units = new List<IArmyUnit>();
        // Only the first new item of each change is looked at, and only if it is an IArmyUnit.
        context.Engine.CollectionChanged += (s, e) => { if (e.NewItems != null && e.NewItems[0] is IArmyUnit) units.Add((IArmyUnit)e.NewItems[0]); };
        context.Engine.Start(7, record, ArmyUnit.BATTLE_ENGINE_VERSION, 0);
        bool hurt = false;
        for (int i = 0; i < 1000 && !completed; i++)
        {
            ((IUpdatable) context.Engine).OnUpdate();
            // Latches once any unit is alive but below full health. It is checked on every tick
            // because a wounded unit may die later and would then no longer count.
            hurt |= units.Exists(u => u.Health > Fix64.Zero && u.Health < stats.UnitHealth);
        }
        Assert.True(hurt);
        Assert.True(completed);
        // Two units were collected in total, and when the engine completes, team 2 has none left
        // while team 1 has exactly one.
        Assert.Equal(2, units.Count);
        Assert.Empty(context.Engine.GetUnits(2));
        Assert.Single(context.Engine.GetUnits(1));
        context.Dispose();
    }
}
