using System;
using System.Linq;
using System.Threading;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The report and replay jobs (30, 31) from the start: a stored player on K1 (two starts first)
    /// whose troops attack Raider (K1-R1) on the server's clock (MINERIA_SERVER_ATTACK).
    /// </summary>
    [Collection("Start")]
    public class ReportJobTests : IDisposable
    {
        static readonly string[] Reports = { "click 1990684449", "click 1990666139", "wait 0.5" };

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MINERIA_SERVER_ATTACK", null);
        }

        /// <summary>The fight of the setting's value, once the server's clock has kept its record.</summary>
        static JObject Fight(Game game, string value)
        {
            Environment.SetEnvironmentVariable("MINERIA_SERVER_ATTACK", value);
            for (int i = 0; i < 30; i++)
            {
                lock (game.Server.State)
                    if (game.Server.State.Attacked == value)
                        return (JObject)game.Server.State.Records.Properties().Last().Value;
                Thread.Sleep(100);
            }
            throw new TimeoutException(value);
        }

        static string Run(Game.Session player, params string[] commands)
        {
            return string.Concat(commands.Select(player.Run));
        }

        static Game Primed()
        {
            Game game = Game.Primed();
            Fight(game, "K1-P1 K1-R1");
            return game;
        }

        [Fact]
        public void AFightsReportIsReadItsArmyMarkedReadAndTheReportKeptOverARestart()
        {
            using (Game game = Primed())
            {
                Game.Session player = game.Start();
                string screen = Run(player, new[] { "wait 4" }.Concat(Reports).ToArray());
                Assert.Contains("ListItemControl(Clone)[2]/Label \"BattleResult1 Raider\"", screen);
                // The overview's tile counts the army come back from the fight, unread.
                Assert.Contains("ListItemControl(Clone)[1]/Badge/Count \"1\"", screen);
                screen = player.Run("click ListItemControl(Clone)[2]");
                Assert.Contains("FullScreenRed(Clone)/Title \"BattleResult1\"", screen);
                Assert.Contains("Right_Container/LocationEntry(Clone)/Background/Name \"Raider\"", screen);
                Assert.Contains("Left_Container/TroopEntry(Clone)[2]/Title \"Current_Troops_Lost\"", screen);
                Assert.Contains("Scroll View/CityPoints/Title \"35\"", screen);
                // Back from the report, the list has its own title again.
                Assert.Contains("FullScreenRed(Clone)/Title \"1990665272\"", player.Run("click Back"));
                screen = Run(player, "click ListItemControl(Clone)[1]", "click 1990711445(Clone)", "wait 0.5");
                player.Dispose();
                Assert.Contains(530, game.Server.Answered);
                Assert.Contains(527, game.Server.Answered);
                Assert.True((bool)Model.List(game.Player().City(), "N").Single()["N"]);
                screen = game.Play(new[] { "wait 4" }.Concat(Reports).Concat(new[] { "click ListItemControl(Clone)[2]", "wait 0.5",
                    "click Left_Container/LocationEntry(Clone)/Title/onClick", "wait 2" }).ToArray());
                Assert.Contains("ListItemControl(Clone)[2]/Label \"BattleResult1 Raider\"", screen);
                Assert.DoesNotContain("ListItemControl(Clone)[1]/Badge/Count \"1\"", screen);
                // The fight's target opens the map at Raider's cell, read from its id (K1300,300).
                Assert.Contains("MapRoot/City1990628973(Clone)/1990628872(Clone) \"Raider\"", screen);
            }
        }

        [Fact]
        public void AReportsBattleIsReplayedToItsEndAndAnotherEnginesRecordRefused()
        {
            using (Game game = Primed())
            {
                Game.Session player = game.Start();
                string screen = Run(player, new[] { "wait 4" }.Concat(Reports).Concat(new[] { "click ListItemControl(Clone)[2]/Icon", "wait 4.5", "click Speed4" }).ToArray());
                Assert.Contains("1990669363/1990662470/1990702797 \"Raider\"", screen);
                // The record's seed is the server's own pick: the battle lasts up to its 3 minutes, 60 s at this speed.
                for (int i = 0; i < 62 && !screen.Contains("1990719329 \"BattleResult1\""); i++)
                    screen = player.Run("wait 1");
                Assert.Contains("1990719329 \"BattleResult1\"", screen);
                Assert.Contains("scene 1990683766 MainScene", Run(player, "click 1990679403", "wait 1.5"));
                // Played again from the stored record, without asking.
                Assert.Contains("scene 1990684335 ReplayScene", Run(player, Reports.Concat(new[] { "click ListItemControl(Clone)[2]/Icon", "wait 1" }).ToArray()));
                Assert.Single(game.Server.Answered, 503);
                // Raider's answer, whose record another engine made.
                JObject record = Fight(game, "K1-R1 K1-P1");
                lock (game.Server.State)
                    record["B"]["G"] = "0";
                screen = Run(player, "click 1990684289", "wait 1.5", "click 1990684449", "click 1990666139", "click ListItemControl(Clone)[2]/Icon", "wait 1");
                Assert.Contains("_message \"1990684348\"", screen);
                Assert.Contains("scene 1990683766 MainScene", Run(player, "click 1990669468(Clone)/_bottomButtonContainer/1990715880(Clone)", "wait 1.5"));
                player.Dispose();
                // Neither the battle's views nor leaving it ran into a disposed view.
                Assert.DoesNotMatch("at (SelectableUnit|UnitSelectionView)\\.", player.Output);
            }
        }
    }
}
