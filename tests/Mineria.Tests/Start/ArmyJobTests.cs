using System;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The army jobs (23-29) from the start: marches from the world map that the server stand-in
    /// moves on its clock, the army overview and march dialog, the city's moves, and another
    /// player's army marching on the player's city.
    /// </summary>
    [Collection("Start")]
    public class ArmyJobTests
    {
        private const string Map = "click 1990679001";
        private const string Drag = "drag 640 360 496 216";
        private const string Marcher = "tap 244 108";
        private const string Mine = "tap 676 54";
        private const string Monument = "tap 316 396";
        private const string OneTroop = "click 1990657898(Clone)/Content/1990705899(Clone)[1]";
        private const string Ok = "click 1990669468(Clone)/_bottomButtonContainer/1990715880(Clone)";
        private const string Occupy = "click 1990669468(Clone)/_bottomButtonContainer/1990715880(Clone)[1]";

        [Fact]
        public void MarchesLeaveForTheMineAndTheNeighbourAndTheAttackComesHomeWithItsReport()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = Game.Screens(game.Play("wait 4", Map, "wait 0.5", Drag, "wait 0.5", Mine, "wait 0.5", "click GatherAction(Clone)", "wait 0.5",
                    "click StartButton", Ok, OneTroop, "click StartButton", "wait 0.3", Marcher, "wait 0.5", "click AttackAction(Clone)", "wait 0.5",
                    "click ForceExit", "click StartButton", Occupy, "wait 0.5", "map", "wait 6", "map", Mine, "wait 0.5",
                    Monument, "wait 0.5", "click AttackAction(Clone)", "wait 0.5", "click ForceExit", "click StartButton", "wait 7", Monument, "wait 0.5"));
                // A march of no troops is refused once; then one troop gathers and the rest attack.
                Assert.Contains("_message \"QuickStart_NoTroopsAlertMsg\"", screens[9]);
                Assert.Equal(new[] { 522, 520, 520 }, game.Server.Answered.Where(c => c >= 500 && c < 600));
                Assert.Contains("March(Clone) cell 20.5,20.5", screens[22]);
                Assert.Contains("Unit(Clone)", screens[22]);
                Assert.DoesNotContain("March(Clone)", screens[24].Split(new[] { "scene " }, StringSplitOptions.None)[0]);
                // The camp at the mine fills its load (10 crystal) and holds the mine.
                Assert.Contains("Mine(Clone)/1990628493(Clone) (tap)", screens[24]);
                Assert.Contains("1990665175/1990711633 \"4,990\"", screens[26]);
                Assert.Contains("LordName/Kingdom \"(" + game.Player()["B"] + ")\"", screens[26]);
                // The attack won against Marcher's 2 units, lost a share of its own and came home.
                JObject report = (JObject)Model.List(game.Server.State.Reports, game.Player().Id()).First();
                Assert.True((bool)report["AA"]);
                Assert.NotNull(game.Server.State.Records[(string)report["A"]]);
                Assert.Empty(game.Player("K1-W2").City().Troops());
                // Marcher's cell keeps the time of the attack, whose cooldown the map shows.
                Assert.Contains("1990629661(Clone) cell 12.3,16.3", screens[24]);
                JArray home = game.Player().City().Troops();
                Assert.Equal(5 - Game.Amount((JArray)report["K"], 0), Game.Amount(home, 0));
                Assert.Equal(2 - Game.Amount((JArray)report["K"], 1), Game.Amount(home, 1));
                Assert.Single(Model.List(game.Player().City(), "N"));
                // The raid on the monument takes of its loot, which its cell and dialog show less of, to the city's crystal and its bar.
                long taken = (long)Model.List(game.Server.State.Reports, game.Player().Id()).Last()["R"];
                Assert.True(taken > 0);
                Assert.Equal(300 - taken, (long)Model.List(game.Server.State.MapCells, "K1").Single(c => (int)c["A"] == 5)["K"]["A"]);
                Assert.Contains("Crystal/1990711633 \"" + (300 - taken) + "\"", screens[35]);
                Assert.Contains("1990697941/Number \"" + (500 + taken) + "\"", screens[35]);
            }
        }

        [Fact]
        public void TheArmyOverviewListsAMarchWhoseDialogCountsDownAndTakesTheMapToItsTarget()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = Game.Screens(game.Play("wait 4", Map, "wait 0.5", Drag, "wait 0.5", Marcher, "wait 0.5", "click AttackAction(Clone)", "wait 0.5",
                    "click ForceExit", "click StartButton", Occupy, "wait 0.3", "click 1990684449", "click 1990666139", "click ListItemControl(Clone)", "wait 0.3",
                    "click 1990711445(Clone)", "wait 0.3", "click 1990714735", "wait 6", "click 1990684449", "click 1990666139", "click ListItemControl(Clone)[1]"));
                // The reports' tile (the attack's report is yet to come) opens the overview; its row: the army's name and its march under way.
                Assert.Matches("1990711445\\(Clone\\)/1990702797 \"[A-Z][1-9]\"", screens[15]);
                Assert.Contains("1990711445(Clone)/1990711370 0.", screens[15]);
                // Its row opens the army's march dialog (527 marks it read): the time left and the button to its target.
                Assert.Contains(527, game.Server.Answered);
                Assert.Contains("1990660906(Clone)/1990660947/1990660965/1990711370/1990711633 \"1990661025\"", screens[18]);
                Assert.Contains("1990714735 (click)", screens[18]);
                Assert.Contains("Coordinates \"12, 16\"", screens[19]);
                // Home again, the army has left the overview.
                Assert.Contains("1990660846(Clone)/1990660802", screens[23]);
                Assert.DoesNotContain("1990711445(Clone)", screens[23]);
            }
        }

        [Fact]
        public void FortifyingTheWornTowerRepairsIt()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = Game.Screens(game.Play("wait 4", "tap B12(Clone)", "wait 0.3", "click 1990711255(Clone)", "wait 0.3", "click 1990662707", "wait 0.5",
                    "click 1990669468(Clone)[2]/_bottomButtonContainer/1990715880(Clone)", "wait 0.5"));
                // The tower's dialog offers to fortify it; that opens the repair view, whose button
                // repairs (batch 222) and says so (1990674148).
                Assert.Contains("1990663106(Clone)/1990660476/Content/1990711255(Clone) (click)", screens[2]);
                Assert.Contains("1990662666(Clone)/1990662707 (click)", screens[4]);
                Assert.Contains("_message \"1990674148\"", screens[6]);
                Assert.Equal(2, (int)game.Player().City().Buildings().Cast<JObject>().Single(b => (int)b["B"] == 12)["C"]);
            }
        }

        [Fact]
        public void TheCityMovesToAPlotForTheRelocationItemRejoiningItsChannelThenAtRandomForTheTeleport()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = Game.Screens(game.Play("wait 4", Map, "wait 0.5", Drag, "wait 0.5", "tap 442 450", "wait 0.5", "click BuildAction(Clone)", "wait 1", "map"));
                JObject city = game.Player().City();
                Assert.Equal(new[] { 18, 26 }, new[] { (int)city["B"], (int)city["C"] });
                Assert.Contains("City(Clone) cell 19,27", screens[9]);
                // The faction channel is left and joined again (704), and the relocation item (50) is used.
                Assert.Equal(new[] { 414, 704, 704 }, game.Server.Answered.SkipWhile(c => c != 414).Take(3));
                Assert.DoesNotContain(Model.List(game.Player(), "P").Cast<JObject>(), i => (int)i["A"] == 50);

                // With the relocation item gone, the random teleport (69) heads the group of the teleports.
                game.Play("wait 4", "click 1990712622", "click ListItemControl(Clone)[6]", "click Standard Shop Item Piece_2021Xmas(Clone)[1]/Price_purchase_lbl",
                    "click 1990669468(Clone)[2]/_bottomButtonContainer/1990715880(Clone)[1]", "wait 1");
                Assert.Contains(402, game.Server.Answered);
                Assert.NotEqual(new[] { 18, 26 }, new[] { (int)city["B"], (int)city["C"] });
                Assert.DoesNotContain(Model.List(game.Player(), "P").Cast<JObject>(), i => (int)i["A"] == 69);
            }
        }

        [Fact]
        public void AnotherPlayersArmyMarchingOnTheCityRaisesTheAlertWhoseIconListsIt()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = new string[4];
                Game.With("MINERIA_SERVER_INVADE", "K1-W2", () =>
                {
                    using (Game.Session player = game.Start())
                    {
                        // Marcher sets off a few seconds after the player came online.
                        for (int i = 0; i < 10 && Model.List(game.Player("K1-W2").City(), "N").Count == 0; i++)
                            player.Run("wait 1");
                        screens[0] = player.Run("wait 0.3");
                        screens[1] = player.Run("click InvasionAlert");
                        screens[2] = player.Run("click 1990669468(Clone)[2]/_bottomButtonContainer/1990715880(Clone)") + player.Run("wait 0.3");
                        screens[3] = player.Run("wait 5");
                    }
                });
                // Marcher's army (700) raises the message of an attack on the player's own city and the alert.
                Assert.Contains("_message \"1990679372\"", screens[0]);
                Assert.Contains("1990697011/InvasionAlert (click)", screens[0]);
                Assert.Contains("ArmyListItem(Clone)/Artwork/Name \"Marcher\"", screens[1]);
                Assert.Contains("ArmyListItem(Clone)/Units \"2\"", screens[1]);
                // Its troops are hidden below spy level 6.
                Assert.Contains("_message \"1990698907\"", screens[1]);
                // The city's troops beat it: both sides have the report, and the alert goes.
                Assert.False((bool)Model.List(game.Server.State.Reports, game.Player().Id()).Single()["AA"]);
                Assert.Single(Model.List(game.Server.State.Reports, "K1-W2"));
                // Its message's button shows the army on the map.
                Assert.Contains("MainScene/1990698164/Coordinates", screens[2]);
                Assert.DoesNotContain("InvasionAlert", screens[3]);
            }
        }

        [Fact]
        public void TheScoutActionShowsTheCityLiveWithItsCountdownAndReleasesItOnTheWayBackThenFromItsReport()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = Game.Screens(game.Play("wait 4", Map, "wait 0.5", Drag, "wait 0.5", Marcher, "wait 0.5", "click ScoutAction(Clone)", "wait 1",
                    "click 1990679423", "wait 1", "map", "click 1990684449", "click 1990666139", "wait 0.5", "click ListItemControl(Clone)[2]", "wait 1", "click 1990679423", "wait 1"));
                // The server's look at Marcher's city (503): its lord, its countdown and its stores, after the bonuses (6).
                Assert.Contains("scene 1990627799 SpyScene", screens[8]);
                Assert.Contains("SpyScene/1990697011/1990711913 \"Marcher\"", screens[8]);
                Assert.Contains("SpyScene/1990684218/1990702965 \"1990680067\"", screens[8]);
                Assert.Contains("scene 1990683766 MainScene", screens[10]);
                // The scout's report, kept with its record, opens the view with its age instead, and no release (428) follows.
                JObject report = (JObject)Model.List(game.Server.State.Reports, game.Player().Id()).Single();
                Assert.NotNull(game.Server.State.Records[(string)report["AB"]]);
                Assert.Contains("SpyScene/1990684218/1990702965 \"1990684214\"", screens[16]);
                Assert.Equal(new[] { 503, 6, 428, 6 }, game.Server.Answered.Where(c => c == 503 || c == 6 || c == 428));
                // Marcher's cell keeps the time of the look, whose cooldown the map shows.
                Assert.Contains("1990629644(Clone) cell 12.3,16.3", screens[11]);
                // Raider's city (300,300) shows the 400 crystal of its store, what an attack could take.
                screens = Game.Screens(game.Play("wait 4", Map, "wait 0.5", "click Coordinates", "type MSXInput 300", "type MSYInput 300", "click MSOKButton", "wait 1",
                    "tap 676 396", "wait 0.5", "click ScoutAction(Clone)", "wait 1"));
                Assert.Contains("SpyScene/1990697142/1990697941/1990699542 \"400\"", screens[11]);
            }
        }

        [Fact]
        public void TheOwnCampsMineShowsItsArmyAndAForeignTempleIsRefused()
        {
            using (Game game = Game.Primed())
            {
                string output = game.Play("wait 4", Map, "wait 0.5", Drag, "wait 0.5", Mine, "wait 0.5", "click GatherAction(Clone)", "wait 0.5",
                    "click ForceExit", "click StartButton", "wait 0.3", "tap 928 648", "wait 0.5", "click InfoAction(Clone)", "wait 3", Ok,
                    Mine, "wait 0.5", "click InfoAction(Clone)", "wait 1", "click 1990679423", "wait 1",
                    "click 1990684449", "click 1990666139", "click ListItemControl(Clone)", "wait 0.3", "click 1990711445(Clone)", "wait 0.5");
                string[] screens = Game.Screens(output);
                // The temple is no guild member's.
                Assert.Contains("_message \"ERROR_NO_PERMISSION\"", screens[14]);
                // The camp's mine: the view (408) under the player's header, with the camp's troops, and back.
                Assert.Equal(1, game.Server.Answered.Count(c => c == 408));
                Assert.Contains("scene 1990697025 ResourceScene", screens[20]);
                Assert.Contains("ResourceScene/1990697011/1990711913 \"" + game.Player()["B"] + "\"", screens[20]);
                Assert.Equal(2, screens[20].Split('\n').Count(l => l.Contains("1990697025/1990705899(Clone)") && l.EndsWith("(click)")));
                Assert.Contains("scene 1990683766 MainScene", screens[22]);
                // The camp's row in the army overview (job 24) says where it stays.
                Assert.Contains("1990711445(Clone)/1990711622 \"1990711298\"", screens[26]);
                // Its row opens the mine's dialog with the camp's load.
                Assert.Contains("1990665191(Clone)/1990665035/1990711633 \"", screens[28]);
                Assert.DoesNotContain("Exception", output);
            }
        }

        [Fact]
        public void AGuildMembersTempleOpensWithTheGuildsBannerAndItsTroops()
        {
            using (Game game = Game.Primed())
            {
                string[] screens = null;
                Game.With("MINERIA_SERVER_GUILD", "K1GW1", () => screens = Game.Screens(game.Play("wait 4", Map, "wait 0.5", Drag, "wait 0.5",
                    "tap 1144 288", "wait 0.5", "click InfoAction(Clone)", "wait 3")));
                Assert.Contains("1990664859(Clone)/LordInfo/LordName/Kingdom \"(Wren)\"", screens[6]);
                Assert.Contains("scene 1990697025 ResourceScene", screens[8]);
                Assert.Contains("1990698050/1990707480/1990711633 \"Silver Hand\"", screens[8]);
                Assert.Contains("1990684243/1990656764 0.01", screens[8]);
            }
        }
    }
}
