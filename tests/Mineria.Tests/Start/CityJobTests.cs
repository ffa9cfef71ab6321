using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The city jobs (7-13) from the start: the player's second start shows the city of K1, and
    /// the server stand-in keeps what the city's sub-commands of request 100 change.
    /// </summary>
    [Collection("Start")]
    public class CityJobTests
    {
        /// <summary>
        /// Path of the city hall's label; its quoted text is the hall's level, 1 at the start and 2
        /// once the upgrade is collected.
        /// </summary>
        private const string Hall = "B0(Clone)/PixBase_Archer4(Clone)/1990702876";

        private static JObject City(Game game)
        {
            return game.Player().City();
        }

        private static JObject Building(Game game, long kind)
        {
            // SingleOrDefault gives null when no building has that kind, as after demolishing, and
            // throws if two do. It only suits kinds the city holds once, which is why kind 1 is
            // counted with Count after a second one is built.
            return City(game).Buildings().Cast<JObject>().SingleOrDefault(b => (long)b["B"] == kind);
        }

        private static long Gems(Game game)
        {
            return (long)game.Player()["K"];
        }

        [Fact]
        public void TheCityShowsItsBuildingsResourcesOwnerBuffsAndCards()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity();
                string name = (string)game.Player()["B"];
                Assert.Contains("CityRoot/" + Hall + " \"1\"", screen);
                Assert.Contains("CityRoot/B1(Clone)/sprite_button_harvest_crystals(Clone) (tap)", screen);
                Assert.Contains("1990678558/1990711913 \"" + name + "\"", screen);
                Assert.Contains("1990678558/_PowerRanking/1990711622 \"100\"", screen);
                Assert.Contains("1990698066/1990697941/Number \"500\"", screen);
                Assert.Contains("1990698066/1990697941/Fill 0.25", screen);
                Assert.Contains("1990698083/1990712217(Clone)/1990699542 \"U0\"", screen);
                Assert.Contains("1990684467/1990712639(Clone)[1]/TimeLabel", screen);
            }
        }

        [Fact]
        public void ABuildingPickedFromTheListIsPlacedConfirmedAndBuilt()
        {
            using (Game game = new Game())
            {
                // Chooses the second list entry and its first option, confirms with LeftAButton,
                // prints the screen mid-build for the progress bar, then waits out construction.
                string screen = game.PlayCity("click 1990712639(Clone)[2]", "click 1990670053(Clone)[1]", "wait 0.3", "tap LeftAButton", "wait 0.3", "screen", "wait 4.5");
                Assert.Contains("CityRoot/timer_bar_construction_progress(Clone)", screen);
                Assert.Contains("CityRoot/B1(Clone)[2]/PixBase_Archer4(Clone)/1990702876 \"1\"", screen.Substring(screen.LastIndexOf("> wait 4.5")));
                Assert.Equal(2, City(game).Buildings().Count(b => (long)b["B"] == 1 && (long)b["D"] == 1));
                // Building 3 held 500 at the start, so 450 means the new building cost 50 from it.
                Assert.Equal(450, (long)Building(game, 3)["J"]);
            }
        }

        [Fact]
        public void AnUpgradeRunsItsTimerAndGemsOrGuildHelpSpeedIt()
        {
            using (Game game = new Game())
            {
                // The first wait loads the city before the player record is edited, so AS is
                // already true for every later command.
                game.Play("wait 4");
                game.Player()["AS"] = true;
                string screen = game.Play("wait 4", "tap " + Hall, "wait 0.3", "click UpgradeButton(Clone)", "click 1990662707", "wait 0.5", "click 1990711285(Clone)", "wait 0.5", "click CollectButton(Clone)", "wait 0.5");
                Assert.DoesNotContain("Exception", screen);
                Assert.Contains("CityRoot/" + Hall + " \"2\"", screen.Substring(screen.LastIndexOf("> click CollectButton")));
                JObject hall = Building(game, 0);
                Assert.Equal(2, (long)hall["D"]);
                Assert.Equal(2, (long)hall["M"]);
                Assert.Equal(99, Gems(game));
                // From 500 to 300: the upgrade took 200 from building 3.
                Assert.Equal(300, (long)Building(game, 3)["J"]);
            }
        }

        [Fact]
        public void ADamagedTowerIsRepairedOverTimeOrAtOnceWithGems()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("tap sprite_button_upgrade_defense(Clone)", "wait 0.3", "click 1990662707", "wait 0.5", "click 1990669468(Clone)[2]/_bottomButtonContainer/1990715880(Clone)", "tap B12(Clone)", "wait 0.3", "click SpeedUpButton(Clone)", "wait 0.5");
                Assert.Contains("CityRoot/timer_bar_upgrade_progress(Clone)", screen);
                Assert.DoesNotContain("sprite_button_upgrade_defense(Clone) (tap)", screen.Substring(screen.LastIndexOf("> click SpeedUpButton")));
                // The repaired tower is no longer damaged (O bit 2): its dialog offers no repair.
                Assert.DoesNotContain("RepairButton(Clone)", screen.Substring(screen.LastIndexOf("> click SpeedUpButton")));
                JObject tower = Building(game, 12);
                Assert.Equal(1, (long)tower["C"]);
                Assert.Equal(500, (float)tower["L"]);
                Assert.Equal(0, (int)tower["O"] & 2);
                // 450 from the starting 500: the repair cost 50 from building 3, on top of the
                // gems spent finishing it at once.
                Assert.Equal(450, (long)Building(game, 3)["J"]);
                Assert.Equal(99, Gems(game));
            }
        }

        [Fact]
        public void ADemolishedMineLeavesTheCity()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("tap B1(Clone)/PixBase_Archer4(Clone)/1990702876", "wait 0.3", "click DemolishButton(Clone)", "wait 2.5");
                // Only the screen after the last wait is searched, so the mine must be gone once
                // demolition has had time to finish.
                Assert.DoesNotContain("CityRoot/B1(Clone)", screen.Substring(screen.LastIndexOf("> wait 2.5")));
                Assert.Null(Building(game, 1));
            }
        }

        [Fact]
        public void AHarvestRaisesTheCrystalBar()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("tap sprite_button_harvest_crystals(Clone)", "wait 1.5");
                long stored = (long)Building(game, 3)["J"];
                Assert.InRange(stored, 520, 1000);
                // The floating message shows the gain over the 500 at the start: if the store
                // reads 640 after the harvest, the message must read +140 and the bar's Number
                // must read 640.
                Assert.Contains("CityRoot/B1(Clone)/MessageCrystalHarvested(Clone) \"+" + (stored - 500) + "\"", screen);
                Assert.Contains("1990698066/1990697941/Number \"" + stored + "\"", screen.Substring(screen.LastIndexOf("> wait 1.5")));
            }
        }

        [Fact]
        public void MissingMithrilIsBoughtWithGemsAndTheMineBuilt()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("click 1990712639(Clone)[2]", "click 1990670053(Clone)[2]", "wait 0.3", "click 1990657801", "wait 0.3", "tap LeftAButton", "wait 4.5");
                Assert.Contains("CityRoot/B2(Clone)/PixBase_Archer4(Clone)/1990702876 \"1\"", screen.Substring(screen.LastIndexOf("> wait 4.5")));
                Assert.Contains("1990698066/1990697981/Number \"0\"", screen.Substring(screen.LastIndexOf("> wait 4.5")));
                Assert.Equal(90, Gems(game));
                // Building 4's store ending at 0, with gems at 90, shows that the amount bought
                // with gems at the 1990657801 click was spent on the new mine.
                Assert.Equal(0, (long)Building(game, 4)["J"]);
                Assert.Equal(1, (long)Building(game, 2)["D"]);
            }
        }
    }
}
