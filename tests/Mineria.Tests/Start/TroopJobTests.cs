using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The troop and research jobs (15, 16, 18) from the start: the city of K1 (the player's
    /// second start) with its barracks, hospital and academy, and the server stand-in keeping
    /// what their sub-commands of request 100 change.
    /// </summary>
    [Collection("Start")]
    public class TroopJobTests
    {
        private const string TroopTile = "1990705899(Clone)";
        private const string CountSlider = "1990677351(Clone)/1990709959";

        private static JArray Queue(Game game, long kind)
        {
            return Model.List(game.Player().City().Buildings().Cast<JObject>().Single(b => (long)b["B"] == kind), "I");
        }

        [Fact]
        public void TrainedTroopsQueueInTheBarracksAndJoinTheCity()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("tap B7(Clone)", "wait 0.3", "click TrainButton(Clone)", "wait 0.3",
                    "click " + TroopTile + "[1]", "wait 0.3", "hold " + TroopTile + "[1] 0.7",
                    "slide " + CountSlider + " 0.4", "wait 0.3", "slide " + CountSlider + " 0.2", "wait 0.3",
                    "click " + TroopTile + "[2]", "wait 0.3", "click " + TroopTile + "[2]", "wait 0.3");
                Assert.Contains("CityRoot/icon_queue(Clone)/1990712296", screen);
                Assert.Contains(CountSlider + " 0.20", screen);
                // The second archer of 60 gold is more than the city's 100 gold allow.
                Assert.Contains("_message \"1990657158\"", screen);
                JArray queue = Queue(game, 7);
                Assert.Equal(1, Game.Amount(queue, 1));
                Assert.InRange(Game.Amount(queue, 0) + Game.Amount(game.Player().City().Troops(), 0), 8, 18);

                screen = game.Play("wait 4", "tap B9(Clone)", "wait 0.3");
                long troops = Game.Amount(game.Player().City().Troops(), 0) + Game.Amount(game.Player().City().Troops(), 1);
                Assert.Empty(Queue(game, 7));
                Assert.Equal(3, Game.Amount(game.Player().City().Troops(), 1));
                Assert.True(troops > 9);
                // The lord's power is its troops' (10 a T0, 20 a T1).
                Assert.Equal(10 * Game.Amount(game.Player().City().Troops(), 0) + 60, (long)game.Player()["G"]);
                Assert.Contains("1990664095/1990711633 \"" + troops.ToString("1990700658") + "\"", screen);
            }
        }

        [Fact]
        public void WoundedTroopsHealInTheHospital()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("tap sprite_button_heal(Clone)", "wait 0.3", "hold " + TroopTile + " 0.7", "slide " + CountSlider + " 0.75", "wait 0.3");
                Assert.Contains("CityRoot/icon_queue_2(Clone)/1990712296", screen);
                // The hold queued two of the 4 wounded, the count slider a third.
                Assert.Equal(1, Game.Amount(Model.List(game.Player().City(), "O"), 0));
                screen = game.Play("wait 4");
                Assert.Empty(Queue(game, 17));
                Assert.Equal(9, Game.Amount(game.Player().City().Troops(), 0));
                Assert.DoesNotContain("icon_queue_2", screen);
            }
        }

        [Fact]
        public void ASageBusyInTheBarracksIsFreedForGems()
        {
            using (Game game = new Game())
            {
                string screen = game.PlayCity("tap B7(Clone)", "wait 0.3", "click TrainButton(Clone)", "wait 0.3",
                    "click " + TroopTile + "[1]", "wait 0.3", "click " + TroopTile + "[1]", "click " + TroopTile + "[1]",
                    "tap sprite_button_heal(Clone)", "tap sprite_button_heal(Clone)", "wait 0.3",
                    "click Dialog_Troop_Level_Select(Clone)/Content/" + TroopTile, "wait 0.3",
                    "click 1990660056(Clone)/1990663617", "wait 0.3");
                Assert.Contains("1990660056(Clone)/1990719329 \"1990675113\"", screen);
                // The barracks' queue ended at once, for its gems, and its sage took the hospital's.
                Assert.Empty(Queue(game, 7));
                Assert.True((long)game.Player()["K"] < 100);
                Assert.InRange(Game.Amount(game.Player().City().Troops(), 0), 9, 10);
                Assert.Equal(3, Game.Amount(Model.List(game.Player().City(), "O"), 0));
            }
        }

        [Fact]
        public void AResearchRisesALevelWhenItsTimeEnds()
        {
            using (Game game = new Game())
            {
                const string Popup = "UpgradePanel/";
                string screen = game.PlayCity("click 1990684449", "wait 0.3", "click 1990666104", "wait 0.3",
                    "click TechnologyButton(Clone)[1]", "wait 0.3", "click Information/Upgrade Text", "wait 0.3",
                    "click 1990716337(Clone)[1]", "click Information/Upgrade Text", "wait 0.3",
                    "click 1990660056(Clone)/1990663617", "wait 2", "click Information/Upgrade Text", "wait 0.3");
                // R1 ran first; R0 waited for it, which ended it for gems (213) to run itself.
                Assert.Contains(Popup + "BonusInfo/Label \"R0 1/2\"", screen);
                Assert.Contains(Popup + "Information/Text_UpgradeInfo \"R0 Lv. 2\"", screen);
                JArray researches = Model.List(game.Player(), "O");
                Assert.Equal(new[] { 1, 1 }, researches.Select(t => (int)t["B"]));
                Assert.Equal(99, (long)game.Player()["K"]);
                // R0's second level needs R1 at level 2.
                Assert.Contains("_message \"ERROR_BUILDING_DEPENDENCY_MISSING\"", screen.Substring(screen.LastIndexOf("> click Information/Upgrade Text")));
            }
        }
    }
}
