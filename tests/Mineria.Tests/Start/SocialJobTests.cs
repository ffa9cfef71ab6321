/*
 * Plays chat, mail, friend and profile jobs on a primed player, with the server's reply text and
 * guild set through environment variables for each test. Play puts the start wait first and splits
 * multi-line commands such as Chat into single ones. Assertions read the screen output, often just
 * the part before or after a command found with IndexOf or LastIndexOf, and the server's chats,
 * guild members, mails and answered codes.
 */
using System;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>
    /// The chat, mail and profile jobs (32-37) from the start: a stored player on K1 (two starts
    /// first), its faction's and guild K1GW1's channel, and Wren (K1W8), the world's player who
    /// writes and answers (MINERIA_SERVER_ANSWER).
    /// </summary>
    [Collection("Start")]
    public class SocialJobTests : IDisposable
    {
        /// <summary>
        /// Two commands in one string; Play splits it on the newline.
        /// </summary>
        const string Chat = "click 1990684449\nclick 1990666009";
        const string Send = "click 1990707207";

        /// <summary>
        /// xUnit builds a new instance for every test, so both variables are set before each test
        /// and removed by Dispose after it, since setting null deletes them.
        /// </summary>
        public SocialJobTests()
        {
            Environment.SetEnvironmentVariable("MINERIA_SERVER_ANSWER", "Hi there");
            Environment.SetEnvironmentVariable("MINERIA_SERVER_GUILD", "K1GW1");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MINERIA_SERVER_ANSWER", null);
            Environment.SetEnvironmentVariable("MINERIA_SERVER_GUILD", null);
        }

        /// <summary>The job's commands, after the start (a command may hold several lines).</summary>
        static string Play(Game game, params string[] commands)
        {
            return game.Play(new[] { "wait 4" }.Concat(commands.SelectMany(c => c.Split('\n'))).ToArray());
        }

        [Fact]
        public void ChatShowsTheHistoryAndSendsOnEachChannel()
        {
            using (Game game = Game.Primed())
            {
                // Send is clicked once with nothing typed. Then "hello" goes out on the first
                // channel and, after the second grid button, "guild hello" goes out on the
                // guild's.
                string screen = Play(game, Chat, Send, "type 1990707318 hello", Send, "wait 0.5",
                    "click ItemGridButton(Clone)[2]", "type 1990707318 guild hello", Send, "wait 0.5");
                Assert.Contains("Button/Message \"Welcome to K1\"", screen);
                Assert.Contains("Button/Message \"hello\"", screen);
                Assert.Contains("Button/Message \"Hi there\"", screen);
                Assert.Contains("Button/Message \"guild hello\"", screen);
                // The empty input sent nothing.
                Assert.Single(game.Server.Answered, 706);
                Assert.Single(game.Server.Answered, 707);
                // The guild line is stored under K1GW1, with the sender's id at "D.B" equal to the
                // player's.
                Assert.Contains(game.Server.State.Chats["K1GW1"], l => (string)l["B"] == "guild hello" && (string)l.SelectToken("D.B") == game.Player().Id());
                // The player joined on the tutorial continent; its member row followed its city to K1.
                Assert.Equal(game.Player().Id(), (string)game.Server.State.Guilds.Single(g => g.Id == "K1GW1").Members.Last()["B"]);
            }
        }

        [Fact]
        public void AChatAuthorIsBlockedWrittenToAndItsMarkerDescribed()
        {
            using (Game game = Game.Primed())
            {
                // row is the author row clicked again before each later action: writing to Wren,
                // then the marker.
                string row = "click HelpRequestItem(Clone)[1]/Button";
                string screen = Play(game, Chat, "click HelpRequestItem(Clone)/Button", "click 1990715880(Clone)[6]",
                    "type 1990707318 hello", Send, "wait 0.5",
                    row, "click 1990715880(Clone)[4]", "type 1990662288 Hello Wren", "click 1990662325", "wait 0.5",
                    row, "click 1990715880(Clone)[5]", "type 1990702797 Wren's keep", "click 1990659467", "wait 0.5");
                Assert.Contains("dialog_guild_find_info(Clone)/Header \"UI_GUILD_FIND_INFOMATION\"", screen);
                // The popup offers to block Wren, then, Wren blocked, to unblock; each action closes it.
                Assert.Contains("1990715880(Clone)[6]/1990699542 \"UI_PVP_LADDER_DIALOG_BLOCK\"", screen.Substring(0, screen.IndexOf("> click 1990715880(Clone)[6]")));
                Assert.Contains("1990715880(Clone)[6]/1990699542 \"UI_PVP_LADDER_DIALOG_UNBLOCK\"", screen.Substring(screen.LastIndexOf("> " + row)));
                // After the last action's click the popup is gone.
                Assert.DoesNotContain("dialog_guild_find_info", screen.Substring(screen.LastIndexOf("> click 1990715880(Clone)[5]")));
                // Wren, blocked, answered the line; the answer is left out.
                Assert.Contains(game.Server.State.Chats["K1-1"], l => (string)l["B"] == "Hi there");
                Assert.DoesNotContain("\"Hi there\"", screen);
                Assert.Contains("1990667663(Clone)/1990712651/1990713168/Name \"Wren\"", screen);
                Assert.Contains("_message \"1990662359\"", screen);
                Assert.Contains(game.Server.State.FindPlayer("K1W8").Mails, m => (string)m["C"] == "Hello Wren");
                // The text typed for the marker is kept at "H[0].E" of the first K1-1 line.
                Assert.Equal("Wren's keep", (string)game.Server.State.Chats["K1-1"][0].SelectToken("H[0].E"));
            }
        }

        [Fact]
        public void AGuildMembersHelpRequestIsHelpedOnce()
        {
            using (Game game = Game.Primed())
            {
                // Help is clicked twice; code 228 is answered once, and the request's "F" counts
                // one helper whose id, in "D", is the player's.
                string screen = Play(game, Chat, "click ItemGridButton(Clone)[2]", "click Help", "wait 0.5", "click Help", "wait 0.5");
                Assert.Contains("Button/Message \"Help me build\"", screen);
                Assert.Contains("_message \"1990713112\"", screen);
                Assert.Single(game.Server.Answered, 228);
                JToken help = game.Server.State.Chats["K1GW1"].Single(l => (string)l["B"] == "Help me build")["F"];
                Assert.Equal(1, (int)help["A"]);
                Assert.Equal(new[] { game.Player().Id() }, help["D"].Values<string>());
            }
        }

        [Fact]
        public void AMailIsReadAnsweredStarredAndDeleted()
        {
            using (Game game = Game.Primed())
            {
                // The welcome mail is opened and answered; then the second list item's menu is
                // used twice, first with its third entry and then with its second.
                string screen = Play(game, "click 1990684449", "click 1990666090", "click ListItemControl(Clone)",
                    "type 1990662288 Thanks", "click 1990662325", "wait 0.5",
                    "click ListItemControl(Clone)[2]", "click 1990659163", "click 1990715880(Clone)[3]", "wait 0.5",
                    "click ListItemControl(Clone)[2]", "click 1990659163", "click 1990715880(Clone)[2]", "wait 0.5");
                string[] screens = Game.Screens(screen);
                Assert.Contains("ListItemControl(Clone)/Label \"Welcome\"", screens[2]);
                Assert.Contains("ListItemControl(Clone)/Badge/Count \"1\"", screens[2]);
                // The open inbox follows the mailbox: the mail read loses its badge, Wren's answer
                // comes in unread, the deleted mail goes.
                Assert.DoesNotContain("Badge/Count", screens[3]);
                Assert.Contains("ListItemControl(Clone)[1]/Badge/Count \"1\"", screens[6]);
                Assert.Contains("ListItemControl(Clone)[2]/Label \"Welcome\"", screens[6]);
                Assert.DoesNotContain("\"Welcome\"", screens[14]);
                Assert.Contains("_message \"Write back when you settle in.\"", screen);
                Assert.Contains("_message \"1990686112\"", screen);
                // The 800-range codes must come in exactly this order and number, 803 twice.
                Assert.Equal(new[] { 801, 800, 803, 803, 802 }, game.Server.Answered.Where(c => c >= 800 && c < 900));
                Assert.Contains(game.Server.State.FindPlayer("K1W8").Mails, m => (string)m["C"] == "Thanks");
                // Wren's answer is the only mail left.
                JToken mail = Assert.Single(game.Server.State.Accounts.Single(a => a.DeviceId != null).Mails);
                Assert.Equal("Hi there", (string)mail["C"]);
            }
        }

        [Fact]
        public void FriendsListThePlayersBroughtInWhoAreWrittenToAndBlocked()
        {
            using (Game game = Game.Primed())
            {
                string menu = "1990660116(Clone)/1990715880(Clone)";
                // menu is the popup's button path: its entry [3] writes to Wren, the second lord
                // in the list, and entry [4] blocks.
                string screen = Play(game, "click 1990684449", "click 1990666155", "click MainMenuGrid/ItemGridButton(Clone)[2]", "wait 0.5",
                    "click LordListItem(Clone)[2]", "click " + menu + "[3]", "type 1990662288 Hello friend", "click 1990662325", "wait 0.5",
                    "click LordListItem(Clone)[2]", "click " + menu + "[4]", "click LordListItem(Clone)[2]");
                Assert.Contains("LordListItem(Clone)[2]/Lord/LordName \"Wren\"", screen);
                Assert.Contains("LordListItem(Clone)[2]/Level \"4\"", screen);
                Assert.Contains(game.Server.State.FindPlayer("K1W8").Mails, m => (string)m["C"] == "Hello friend");
                // Blocking turns the menu's block entry into the unblock one.
                Assert.Contains(menu + "[4]/1990699542 \"1990662401\"", screen);
                Assert.Contains(menu + "[4]/1990699542 \"1990657551\"", screen.Substring(screen.LastIndexOf("> click LordListItem(Clone)[2]")));
            }
        }

        [Fact]
        public void TheLordsAndAnotherPlayersProfilesOpen()
        {
            using (Game game = Game.Primed())
            {
                string screen = Play(game, "click 1990678558", "click ListItemControl(Clone)[5]", "wait 0.3", "click Close",
                    Chat, "click HelpRequestItem(Clone)/Button", "click 1990715880(Clone)[3]", "wait 0.3");
                string lord = "FullScreenBlue(Clone)/1990661337(Clone)/1990712750/1990660931/ListItemControl(Clone)[8]/Label \"1990661587\"";
                string info = "FullScreenBlue(Clone)/FriendError(Clone)/1990712750/1990660931/ListItemControl(Clone)[3]/Label \"1990716809\"";
                // close and wren mark where Close and Wren's profile button were clicked. They
                // split the output so the lord panel and info entry are required before Close, the
                // info entry is absent after it, and Wren's details are looked for after wren;
                // Substring throws if either mark is missing.
                int close = screen.IndexOf("> click Close"), wren = screen.IndexOf("> click 1990715880(Clone)[3]");
                Assert.Contains(lord, screen.Substring(0, close));
                Assert.Contains(info, screen.Substring(0, close));
                // Wren's profile: the lord panel of Wren's city, whose name, power and guild come with 426.
                Assert.DoesNotContain(info, screen.Substring(close));
                Assert.Contains("1990664957(Clone)/LordInfo/LordName/Kingdom \"(Wren)\"", screen.Substring(wren));
                Assert.Contains("1990664957(Clone)/_PowerRanking/1990711622 \"Power 1,200\"", screen.Substring(wren));
                Assert.Contains("1990664957(Clone)/1990718266/1990711622 \"Silver Hand\"", screen.Substring(wren));
            }
        }
    }
}
