using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>The world-map jobs (19-22) from the start: the player against the server stand-in.</summary>
    [Collection("Start")]
    public class MapJobTests
    {
        [Fact]
        public void TheMapOpensAroundTheCityFetchesWhatADragBringsInShowsAnotherPlayersMoveAndGoesBack()
        {
            using (Game game = Game.Primed())
            {
                // The drag moves 144 pixels left and up. At the 36 pixels per cell the asserts
                // imply, that is 4 cells, so the centre goes from "20, 20" (screen 1) to 24,24
                // (screen 3).
                string[] commands = { "wait 4", "click 1990679001", "wait 0.5", "drag 640 360 496 216", "wait 2.5", "map", "click 1990665418" };
                // Play runs on its own task so this thread can count the server's answers while
                // the commands are still going.
                Task<string> play = Task.Run(() => game.Play(commands));
                // Once the drag has fetched the sectors it brought in, the neighbour moves its city.
                while (!play.IsCompleted && game.Server.Answered.Count(c => c == 416) < 4)
                    Thread.Sleep(50);
                string[] screens = null;
                // The move setting is applied only here, after the four fetches were counted, so
                // the neighbour's move follows the drag's fetches.
                Game.With("MINERIA_SERVER_MOVE", "K1-W2 26,26", () => screens = Game.Screens(play.Result));
                Assert.Contains("Coordinates \"20, 20\"", screens[1]);
                Assert.Contains("map centre 24,24", screens[3]);
                // The pixel positions follow 36 per cell. Against cell 21,21 at 532 252, cell
                // 13,17 is 8 cells left (532 − 288 = 244) and 4 up (252 − 144 = 108).
                Assert.Contains("City(Clone) cell 13,17 at 244 108 \"3\" \"Marcher\"", screens[3]);
                Assert.Contains("City(Clone) cell 21,21 at 532 252 \"1\"", screens[3]);
                Assert.Contains("Temple(Clone) cell 32,32 at 928 648 \"1\"", screens[3]);
                // Exactly four: neither the move nor the second "map" fetched more sectors.
                Assert.Equal(4, game.Server.Answered.Count(c => c == 416));
                // The city is now at cell 27,27, which is 6 cells past 21,21, or 216 pixels in
                // each direction: 748 468.
                Assert.Contains("City(Clone) cell 27,27 at 748 468 \"3\" \"Marcher\"", screens[5]);
                Assert.DoesNotContain("City(Clone) cell 13,17", screens[5]);
                // The push's effects: the city leaving its old place and coming to the new one.
                Assert.Contains("1990629541(Clone) cell 13,17", screens[5]);
                Assert.Contains("1990629616(Clone) cell 27,27", screens[5]);
                // Screen 6 follows the last click, which leaves the map; its Coordinates button is
                // gone there.
                Assert.Contains("1990697011/1990679001 (click)", screens[6]);
                Assert.DoesNotContain("Coordinates", screens[6]);
            }
        }

        [Fact]
        public void AJumpCentresTheMapOnTheCoordinatesTypedRefusesOnesOutsideTheContinentAndReachesTheWorldMapWhoseHomeGoesBack()
        {
            using (Game game = Game.Primed())
            {
                // X 600 is refused first (screen 6). X is then corrected to 100 (screen 9), and
                // afterwards continent 3 is entered at 8,8 (screens 13-16).
                string[] screens = Game.Screens(game.Play("wait 4", "click 1990679001", "wait 0.5", "click Coordinates",
                    "type MSXInput 600", "type MSYInput 100", "click MSOKButton", "click _bottomButtonContainer/1990715880(Clone)",
                    "type MSXInput 100", "click MSOKButton", "wait 0.5", "map",
                    "click Coordinates", "type MSContinentInput 3", "type MSXInput 8", "type MSYInput 8", "click MSOKButton", "wait 0.5", "click 1990684377"));
                Assert.Contains("MSContinentInput [1]", screens[3]);
                // The refused location leaves the dialog open with the typed 600 still in the
                // input.
                Assert.Contains("\"tool_need_valid_location\"", screens[6]);
                Assert.Contains("MSXInput [600]", screens[6]);
                // With X corrected, the same OK closes the dialog and the button shows the new
                // coordinates.
                Assert.DoesNotContain("MapSaveDlg", screens[9]);
                Assert.Contains("Coordinates \"100, 100\"", screens[9]);
                Assert.Contains("map centre 100,100", screens[11]);
                // Continent 3 is the world map: its buttons show, and home goes back to the city.
                Assert.Contains("1990698124/1990684377 (click)", screens[17]);
                Assert.DoesNotContain("Coordinates", screens[17]);
                Assert.Contains("1990697011/1990679001 (click)", screens[18]);
                Assert.DoesNotContain("1990698124", screens[18]);
            }
        }

        [Fact]
        public void TheNewsFeedShowsTheContinentsFactionRegionsZoomsOutAndInAndGoesBackToTheMenu()
        {
            using (Game game = Game.Primed())
            {
                // Screens 4, 7 and 10 are the "map" dumps taken after opening, zooming out and
                // zooming in.
                string output = game.Play("wait 4", "click 1990684449", "click 1990666059", "wait 0.5", "map",
                    "click 1990670158/1990660734/1990711622", "wait 0.5", "map", "click 1990670271/1990711622", "wait 0.5", "map", "click 1990659163");
                string[] screens = Game.Screens(output);
                Assert.Contains("continent K1 zoom 0.70", screens[4]);
                // The default zoom is the middle view: no overview until zoomed out.
                Assert.DoesNotContain("ContinentOverview", screens[4]);
                // Carriage returns are stripped so the multi-line match works whatever the line
                // endings.
                Assert.Contains("  sections 000..111\n  sections 000..111\n  sections 000..111\n  sections ........\n", screens[4].Replace("\r", ""));
                Assert.Contains("  sections 33....22\n", screens[4].Replace("\r", ""));
                Assert.Contains("1990670271/1990659328/1990702797 \"1990700555\"", screens[4]);
                Assert.Contains("continent K1 zoom 0.50", screens[7]);
                Assert.Contains("ContinentOverview/1990718023/T1 (click)", screens[7]);
                // The zoom is the text after the first "zoom " up to the line end. It is parsed
                // with the invariant culture so the decimal point reads the same in any locale.
                float zoomed = float.Parse(screens[10].Split(new[] { "zoom " }, StringSplitOptions.None)[1].Split('\n')[0], System.Globalization.CultureInfo.InvariantCulture);
                // Up to the view's maximum: four times the reference zoom, 16 times the default 0.70 here.
                Assert.InRange(zoomed, 0.71f, 11.25f);
                Assert.DoesNotContain("Exception", output);
                // Screen 11 follows the final click back to the menu.
                Assert.DoesNotContain("1990670140", screens[11]);
                Assert.Contains("1990666023(Clone)/1990715210/1990666059 (click)", screens[11]);
            }
        }

        [Fact]
        public void ACellShowsTheLordOfACityAMinesStockATemplesStoryAMonumentsLootAndAPlotsPlace()
        {
            using (Game game = Game.Primed())
            {
                // The taps reuse test one's drag, so 244 108 is the Marcher city at cell 13,17 and
                // 928 648 is the temple at 32,32.
                string output = game.Play("wait 4", "click 1990679001", "wait 0.5", "drag 640 360 496 216", "wait 0.5",
                    "tap 244 108", "wait 0.5", "tap 676 54", "wait 0.5", "tap 928 648", "wait 0.5", "tap 316 396", "wait 0.5",
                    "tap 442 450", "wait 0.5", "click FactionSymbol");
                string[] screens = Game.Screens(output);
                // The lord's profile (power, honor) comes with request 426.
                Assert.Contains("_Title \"TILE_CITY\"", screens[6]);
                Assert.Contains("LordName/Kingdom \"(Marcher)\"", screens[6]);
                Assert.Contains("_PowerRanking/1990711622 \"Power 1,200\"", screens[6]);
                Assert.Contains("_Honor/1990711622 \"40\"", screens[6]);
                Assert.Contains(426, game.Server.Answered);
                Assert.Contains("1990664246(Clone)/1990665175/1990711633 \"5,000\"", screens[8]);
                Assert.Contains("_Title \"TILE_TEMPLE\"", screens[10]);
                Assert.Contains("MapCellDetailsTemple(Clone)/1990716326 \"MapCell DuelingGround History\"", screens[10]);
                Assert.Contains("Crystal/1990711633 \"300\"", screens[12]);
                Assert.Contains("Gold/1990711633 \"100\"", screens[12]);
                Assert.Contains("_Title \"TILE_LAND\"", screens[14]);
                Assert.Contains("MapCellDetailsZone(Clone)/Relationship/1990711622 \"Zone 1\"", screens[14]);
                // The plot's zone lies in a region of faction 0 (world.json's K1 regions, as its sections).
                Assert.Contains("_message \"Faction_0\"", screens[15]);
                Assert.DoesNotContain("Exception", output);
            }
        }
    }
}
