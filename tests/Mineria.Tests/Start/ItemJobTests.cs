/*
 * Plays item, shop, referral, blog, help, option, ranking and boost jobs as command lists through
 * Game.Play. It checks the printed screen text together with the player JSON and answered request
 * codes that game.Server keeps. Inventory counts are read through Items. The ranking test instead
 * runs the client's LoginFlow in this process through SignedIn: it points environment variables
 * and StorageHelper's private folder field at the test game, pumps frames with Frames until the
 * sign-in reports, runs the test body and puts every changed setting back in finally.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using Mineria.GUI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The item, shop, referral, blog, ranking, help and option jobs (45-52) from the start, each
    /// on a stored player (two starts first: the second leaves the tutorial). Jobs the start can't
    /// reach (a purchase paid, the ranking) run in this process against the server stand-in.
    /// </summary>
    [Collection("Start")]
    public class ItemJobTests
    {
        /// <summary>
        /// Looks up one item kind in the player's "P" array: the first entry whose "A" equals kind
        /// gives its "B", and a kind with no entry counts as 0, so asserting 0 holds whether the
        /// stack was emptied or removed.
        /// </summary>
        static long Items(JObject player, int kind)
        {
            JToken stack = ((JArray)player["P"]).FirstOrDefault(i => (int)i["A"] == kind);
            return stack == null ? 0 : (long)stack["B"];
        }

        [Fact]
        public void InventoryItemsAreUsedAndARunningBuffIsHeldBack()
        {
            using (Game game = Game.Primed())
            {
                // Entries 3 and 5 are used, then a piece of entry 6; entry 3's price label is
                // clicked again half a second after its first use, and that repeat is the one
                // expected to draw ERROR_BUFF_IN_COOLDOWN.
                string screen = game.Play("wait 4", "click 1990712622", "click ListItemControl(Clone)[3]", "click Price_purchase_lbl", "wait 0.5",
                    "click Price_purchase_lbl", "click Back", "click ListItemControl(Clone)[5]", "click Price_purchase_lbl", "wait 1.2", "click Back",
                    "click ListItemControl(Clone)[6]", "click Standard Shop Item Piece_2021Xmas(Clone)[2]/Price_purchase_lbl");
                Assert.Contains("\"Item_Used\"", screen);
                Assert.Contains("\"ERROR_BUFF_IN_COOLDOWN\"", screen);
                Assert.Contains("\"RandomTeleportContent\"", screen);
                JObject player = game.Player();
                // One buff and one resource pack used: the buff runs, the crystal store holds 1000 more.
                Assert.Equal(1, Items(player, 1));
                Assert.Equal(2, Items(player, 2));
                Assert.Equal(1, Items(player, 69));
                // One entry in "S" after two tries of the same buff: the refused repeat added
                // nothing.
                Assert.Single((JArray)player["S"]);
                // The crystal store is the city building whose "B" is 3, with its amount in "J":
                // 1500 is the pack's 1000 on top of 500 before, and the screen shows the same
                // figure formatted as "1,500".
                Assert.Equal(1500, (long)player.City().Buildings().Single(b => (int)b["B"] == 3)["J"]);
                Assert.Contains("1990698066/1990697941/Number \"1,500\"", screen);
            }
        }

        [Fact]
        public void AShopPurchaseFailsUnpaidAndShowsTheStoreMessage()
        {
            using (Game game = Game.Primed())
            {
                // One purchase goes straight from the shop list and one through the item package
                // dialog; with billing unavailable, each shows the store's message for its own
                // product, gems_100 and gems_pack.
                string screen = game.Play("wait 4", "click 1990678558", "click ListItemControl(Clone)[1]", "click 1990712801(Clone)",
                    "click 1990712704(Clone)", "click Purchase", "wait 0.5");
                Assert.Contains("\"billing unavailable: gems_100\"", screen);
                Assert.Contains("ItemPackageDialog(Clone)/Scroll View/List/1990715774(Clone)[2]/1990702797 \"Item2\"", screen);
                Assert.Contains("\"billing unavailable: gems_pack\"", screen);
                // Code 300 never appears among the answers and gems stay at the primed 100, so
                // neither failed payment granted anything.
                Assert.DoesNotContain(300, game.Server.Answered);
                Assert.Equal(100, (long)game.Player()["K"]);
            }
        }

        [Fact]
        public void InviteCodeMilestoneAndPlayersBroughtIn()
        {
            using (Game game = Game.Primed())
            {
                string screen = game.Play("wait 4", "click 1990684449", "click 1990666186", "type InvitationInput/1990721185 12345", "click 1990721212",
                    "type InvitationInput/1990721185 0000000w1", "click 1990721212", "wait 0.5", "click 1990721212", "wait 0.5",
                    "click 1990714281", "wait 0.5", "click ItemGridButton(Clone)[2]", "wait 0.5");
                string[] screens = Game.Screens(screen);
                // A code of the wrong length is refused before it is sent.
                Assert.Contains("\"ERROR_USER_REFERRER_NOT_FOUND\"", screen);
                // Of the two codes typed, only the full-length second one goes out, so code 125 is
                // answered exactly once.
                Assert.Equal(1, game.Server.Answered.Count(c => c == 125));
                Assert.Contains("InvitationInput/1990721212/1990699542 \"1990721131\"", screen);
                // The claimed joining reward leaves the page; the milestone's reward can be claimed at once.
                Assert.DoesNotContain("InvitationInput/1990721212", screens[9]);
                Assert.Contains("\"1990682375\"", screen);
                Assert.DoesNotContain("MyPoint_Wrapper/1990714204 (click) disabled", screens[11]);
                Assert.Contains("LordListItem(Clone)[1]/Lord/LordName \"Rookie\"", screen);
                JObject player = game.Player();
                // The player ends with "AK" true, no "D" under "AZ" and 150 gems, 50 over the
                // primed 100, while the server's player K1W1 records 1 in "AI".
                Assert.True((bool)player["AK"]);
                Assert.Null(player["AZ"]["D"]);
                Assert.Equal(150, (long)player["K"]);
                Assert.Equal(1, (int)game.Server.State.FindPlayer("K1W1").Player["AI"]);
            }
        }

        [Fact]
        public void TheBlogOpensItsPageAndRewardsItsLatestPostOnce()
        {
            using (Game game = Game.Primed())
            {
                string screen = game.Play("wait 4", "click 1990684449", "click 1990666125", "wait 0.5", "click Back", "click 1990666125", "wait 0.5");
                Assert.Contains("UniWebView " + game.Server.Url.Replace("ws://", "http://") + "blog", screen);
                Assert.Contains("FullScreenRed(Clone)/Title \"1990665935\"", screen);
                // Code 123 is answered on both openings, yet gems rise only from 100 to 110, so
                // the second answer paid nothing.
                Assert.Equal(2, game.Server.Answered.Count(c => c == 123));
                Assert.Equal(110, (long)game.Player()["K"]);
            }
        }

        [Fact]
        public void TipsAndHelpReachTheHelpDeskAndItsRepliesTheMenu()
        {
            using (Game game = Game.Primed())
            {
                // The two helpdesk commands play the help desk's callbacks into the client: a
                // notification count of 2, which the menu's Count label then shows, and a new
                // conversation, which the log reports with the events it kept.
                string screen = game.Play("wait 4", "click 1990684449", "click 1990666007", "click 1990666204",
                    "helpdesk didReceiveNotificationCount 2", "helpdesk newConversationStarted", "wait 0.5");
                Assert.Contains("help desk: conversation opened (4 events kept)", screen);
                Assert.Contains("1990715210/1990666204/1990712244/Count \"2\"", screen);
                Assert.NotNull((string)game.Player()["AG"]);
            }
        }

        [Fact]
        public void OptionsSwitchMusicBatteryNotificationsAndLanguage()
        {
            using (Game game = Game.Primed())
            {
                // NGUI_KNOWN_LANGUAGES is set before the start so the language list offers en, kr,
                // ja and ru. The first options dump comes before the switch to kr; the second
                // comes after three seconds, once the new language has gone through the splash and
                // sign-in.
                string screen = game.Play("set NGUI_KNOWN_LANGUAGES en,kr,ja,ru", "wait 4", "click 1990684449", "click 1990666235", "click Music",
                    "click Button_Fire", "click 1990717330", "click Notification1", "wait 0.5", "options",
                    "click Button_Earthy", "click KR-Label", "wait 3", "options");
                Assert.Contains("options: music off, sound on, language en, battery 2, frame rate 15", screen);
                Assert.Contains("BatteryOptionControl(Clone)/1990717330/1990707545 \"1990716466\"", screen);
                Assert.Equal(1, (long)game.Player()["AQ"]);
                // The language change goes back through the splash and signs in again.
                Assert.Contains("scene 1990684171", screen);
                Assert.Contains("options: music off, sound on, language kr, battery 2, frame rate 15", screen);
            }
        }

        // In this process: the game signed in to the server stand-in, as the start does.

        static void SignedIn(Game game, Action run)
        {
            // Both variables are saved so finally can put them back; writing back null deletes a
            // variable, matching one that was unset before.
            string server = Environment.GetEnvironmentVariable("MINERIA_SERVER"), data = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            // The continent the server hands a new device is kept for the process's later sign-ins,
            // the data folder from its first use: both are put back.
            string continent = GameSettings.cachedSetting;
            // StorageHelper's private static mPersistentDataPath is reached by reflection and
            // cleared, so its next use reads UNITY_PERSISTENT_DATA_PATH as set below; the old
            // value waits in stored.
            System.Reflection.FieldInfo folder = typeof(StorageHelper).GetField("mPersistentDataPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object stored = folder.GetValue(null);
            folder.SetValue(null, null);
            Environment.SetEnvironmentVariable("MINERIA_SERVER", game.Server.Url);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(game.Folder, "here"));
            try
            {
                // Player.Current and open dialogs are cleared so nothing from an earlier run in
                // the process carries over. A UIRoot with a dialogs container then gives
                // DialogRoot a place for the dialogs opened next.
                UnityPlayer.Prefabs.Register();
                global::Player.Current = null;
                UIDialog.ClearAllDialogs();
                GameObject container = new GameObject("dialogs");
                container.transform.parent = new GameObject("ui").AddComponent<UIRoot>().transform;
                DialogRoot.SetContainer(container);
                Mineria.Utils.UpdateManager.BeginInvoke(delegate { });
                // done stays null until LoginFlow reports, so Frames pumps until either outcome
                // arrives or five seconds pass. run follows in every case, which leaves a failed
                // sign-in to show in the test's own asserts.
                bool? done = null;
                LoginFlow flow = new LoginFlow();
                flow.RegisterCompletion(r => done = r);
                flow.BeginSession(true);
                Frames(() => done != null);
                run();
            }
            finally
            {
                // This runs whether run passed or threw, so later tests in the process get back
                // the continent, folder, current player and variables as they were.
                Message.SetSuspended(true);
                GameSettings.cachedSetting = continent;
                folder.SetValue(null, stored);
                global::Player.Current = null;
                Environment.SetEnvironmentVariable("MINERIA_SERVER", server);
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
            }
        }

        /// <summary>
        /// Checks the condition before each frame, so it may return without pumping any; after five
        /// seconds of wall-clock time it returns silently, and the caller must check the outcome
        /// itself.
        /// </summary>
        static void Frames(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!until() && DateTime.Now < end)
                UnityHost.Frame();
        }

        [Fact]
        public void TheRankingListsTheServersPlayersStrongestFirst()
        {
            using (Game game = new Game())
                SignedIn(game, () =>
                {
                    RankingListDialog ranking = RankingListDialog.ShowRanking("power", "", "close", false);
                    // Expected order: every account's player by "G" descending, a missing "G"
                    // counting as 0, mapped to its name "B"; the sort is stable, so ties keep
                    // account order.
                    string[] strongest = game.Server.State.Accounts.Select(a => a.Player).OrderByDescending(p => (long?)p["G"] ?? 0).Select(p => (string)p["B"]).ToArray();
                    Frames(() => ranking.DialogObject.GetComponentsInChildren<UILabel>().Count(l => l.name == "Name") >= 3);
                    UnityHost.Run(0.2f);
                    // Labels are ordered top to bottom by local y, and Take(names.Length) compares
                    // only as many expected names as rows were built.
                    string[] names = ranking.DialogObject.GetComponentsInChildren<UILabel>().Where(l => l.name == "Name")
                        .OrderByDescending(l => l.transform.localPosition.y).Select(l => l.text).ToArray();
                    // The rows in view, from the top.
                    Assert.Equal(strongest.Take(names.Length), names);
                });
        }

        [Fact]
        public void TheBoostButtonsGemDialogTakesTheFinishingItemOrItsGemPriceAndRefusesTooFewGems()
        {
            using (Game game = Game.Primed())
            {
                // A new crystal mine under construction, its dialog's boost button and the gem dialog's button.
                string[] boost = { "click 1990712639(Clone)[2]", "click 1990670053(Clone)[1]", "wait 0.3", "tap LeftAButton", "wait 0.5", "tap B1(Clone)[2]", "wait 0.3",
                    "click BoostButton(Clone)", "wait 0.3", "click 1990660116(Clone)/1990715880(Clone)", "wait 0.5" };
                // After one start wait the boost sequence is played twice, so screens[8] and
                // screens[19] are the same step of the two rounds, 11 commands apart.
                string[] screens = Game.Screens(game.Play(new[] { "wait 4" }.Concat(boost).Concat(boost).ToArray()));
                // The new player's finishing item (87) ends the construction (207: the new mine goes), then its price, 20 of the 100 gems.
                Assert.Contains("1990660116(Clone)/1990715880(Clone)/1990699542 \"1990658885\"", screens[8]);
                Assert.Contains("_message \"1990673985\"", screens[10]);
                Assert.Contains("1990660116(Clone)/1990715880(Clone)/1990699542 \"1990658978\"", screens[19]);
                JObject player = game.Player();
                Assert.Equal(0, Items(player, 87));
                // 80 gems is the primed 100 less the 20-gem price paid in the second round; the
                // first round used item 87 instead.
                Assert.Equal(80, (long)player["K"]);
                Assert.Single(player.City().Buildings().Cast<JObject>(), b => (int)b["B"] == 1);

                // With 10 gems the price is refused, on screen, and the new mine stays.
                player["K"] = 10;
                // One round only, so screens[10] is the same step as in the first round's check.
                screens = Game.Screens(game.Play(new[] { "wait 4" }.Concat(boost).ToArray()));
                Assert.Contains("_message \"ERROR_NOT_ENOUGH_GEM\"", screens[10]);
                Assert.Equal(10, (long)player["K"]);
                Assert.Equal(2, player.City().Buildings().Cast<JObject>().Count(b => (int)b["B"] == 1));
            }
        }
    }
}
