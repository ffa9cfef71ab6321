using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>The guild jobs (38-44) from the start: the player against the server stand-in.</summary>
    [Collection("Start")]
    public class GuildJobTests
    {
        /// <summary>Signs in a stored player on the city path and opens the guild dialog from the main menu.</summary>
        static readonly string[] OpenGuild = { "wait 4", "click 1990684449", "click 1990666169", "wait 0.5" };

        static string Play(Game game, params string[] commands)
        {
            return game.Play(OpenGuild.Concat(commands).ToArray());
        }

        /// <summary>The screen printed after the last command before quit.</summary>
        static string Last(string output)
        {
            // quit is the echo of the closing quit, and last is the echo before it, found by
            // searching back from just before quit. The result runs from that echo's newline up to
            // the quit echo. Output without a quit echo, or without a command before it, gives
            // negative indices and the call throws.
            int quit = output.LastIndexOf("\n> quit");
            int last = output.LastIndexOf("\n> ", quit - 1);
            return output.Substring(last, quit - last);
        }

        static GuildRecord Guild(Game game, string name)
        {
            // Matches A against the name; gives null when no guild has it and throws if two do.
            return game.Server.State.Guilds.SingleOrDefault(g => (string)g.Guild["A"] == name);
        }

        /// <summary>Founding asks for a city hall at level 5: the stored player gets it.</summary>
        static void RaiseCityHall(Game game)
        {
            // First throws if the city has no building whose B is 0; the lock on State keeps this
            // write from interleaving with any other holder of that lock.
            lock (game.Server.State)
                game.Player().City().Buildings().First(b => (int)b["B"] == 0)["D"] = 5;
        }

        /// <summary>
        /// Founds Golden Shield [GLD]. It types both names and leaves the short-name field so the
        /// name is checked. It then clicks the price and 1990657801, the buy prompt's button shown
        /// in the founding test, to cover the gold. Run it after RaiseCityHall.
        /// </summary>
        static readonly string[] Found = { "click ItemGridButton(Clone)[2]", "type _nameInput Golden Shield", "type _shortNameInput GLD", "deselect _shortNameInput", "wait 0.5", "click _globalResourceTypeView/_iconAndValue", "click 1990657801", "wait 0.5" };

        /// <summary>
        /// Joins the first listed guild straight away; the tests that use it treat that guild as
        /// Silver Hand.
        /// </summary>
        static readonly string[] JoinSilverHand = { "click ItemGridButton(Clone)[3]", "wait 0.5", "click GuildListItem(Clone)[1]", "click 1990715880(Clone)[2]", "wait 0.5", "click Join", "wait 0.5" };

        [Fact]
        public void GuildsOfTheFactionAreListedSearchedAndShown()
        {
            using (Game game = Game.Primed())
            {
                string output = Play(game, "click ItemGridButton(Clone)[3]", "wait 0.5", "type 1990707318 Ir", "click 1990707207",
                    "type 1990707318 Iron", "click 1990707207", "wait 0.5", "click GuildListItem(Clone)", "click 1990715880(Clone)[2]", "wait 0.5");
                Assert.Contains("Subtitle \"WAR POINTS: 1200. MEMBERS: 3/50. TIER: 1\"", output);
                Assert.DoesNotContain("WAR POINTS: 0.", output);
                Assert.Contains("\"ERROR_SEARCH_TERM_TOO_SHORT\"", output);
                string shown = Last(output);
                Assert.Contains("GuildInfoPanel(Clone)/Name \"Iron Pact [IRP]\"", shown);
                Assert.Contains("GuildInfoPanel(Clone)/Leader \"Corvin\"", shown);
                Assert.Equal(2, game.Server.Answered.Count(c => c == 930));
                Assert.Contains(905, game.Server.Answered);
            }
        }

        [Fact]
        public void AGuildIsFoundedWithItsBannerAndThePlayerLeadsIt()
        {
            using (Game game = Game.Primed())
            {
                RaiseCityHall(game);
                // One script makes three founding attempts: a banner choice with too little gold
                // that ends in the buy prompt, then Silver Hand, which is taken, then Golden
                // Shield, which goes through.
                string output = Play(game, "click ItemGridButton(Clone)[2]", "click 1990707194/_iconAndValue", "click 1990658627/1990712750/1990658668(Clone)[2]", "click 1990658566",
                    "click _globalResourceTypeView/_iconAndValue", "click 1990657801", "wait 0.2",
                    "type _nameInput Silver Hand", "type _shortNameInput GLD", "deselect _shortNameInput", "wait 0.5", "click _globalResourceTypeView/_iconAndValue", "wait 0.2",
                    "type _nameInput Golden Shield", "deselect _nameInput", "wait 0.5", "click _globalResourceTypeView/_iconAndValue", "wait 0.5");
                // Too little gold: the buy prompt; then an empty name and a taken one are refused.
                Assert.Contains("1990657795(Clone)/1990657801 (click)", output);
                Assert.Contains("id_please_enter_your_guild_name", output);
                Assert.Contains("\"ERROR_GUILD_NAME_ALREADY_EXISTS\"", output);
                Assert.Contains("GuildInfoPanel(Clone)/Name \"Golden Shield [GLD]\"", Last(output));
                GuildRecord guild = Guild(game, "Golden Shield");
                Assert.Equal(65536, (int)guild.Guild["F"]);
                Assert.Equal(5, (int)game.Player()["J"]["D"]);
                Assert.Equal(guild.Id, (string)game.Player()["J"]["A"]);
                // The gold bought up to the founding price (500) went on it.
                Assert.Equal(0, (long)game.Player().City().Buildings().Single(b => (int)b["B"] == 18)["J"]);
            }
        }

        [Fact]
        public void APlayerAsksToJoinJoinsAnOpenGuildAndLeavesIt()
        {
            using (Game game = Game.Primed())
            {
                // Applies to the second guild with its info's first button, then tries Join on it
                // and is told the application exists. It then goes back and joins the first guild
                // outright.
                string output = Play(game, "click ItemGridButton(Clone)[3]", "wait 0.5", "click GuildListItem(Clone)[2]", "click 1990715880(Clone)[1]", "wait 0.5",
                    "click GuildListItem(Clone)[2]", "click 1990715880(Clone)[2]", "wait 0.5", "click Join", "wait 0.5", "click Back", "wait 0.2",
                    "click GuildListItem(Clone)[1]", "click 1990715880(Clone)[2]", "wait 0.5", "click Join", "wait 0.5");
                Assert.Contains("\"1990659726\"", output);
                Assert.Contains("\"ERROR_GUILD_ALREADY_APPLIED\"", output);
                // Joined: the dialog below is rebuilt for the guild, which the player subscribes to.
                Assert.Contains("ItemGridButton(Clone)[6]/Label \"GuildRanksTitle\"", Last(output));
                Assert.Contains("GuildInfoPanel(Clone)/Members \"4/50\"", Last(output));
                Assert.Contains(703, game.Server.Answered);
                // Joining Silver Hand leaves no pending application in Iron Pact, the guild
                // applied to earlier.
                Assert.Empty(Guild(game, "Iron Pact").Applicants);
                // A new session opens the sixth grid entry and confirms leaving; Silver Hand drops
                // from the 4 members shown after joining to 3.
                output = Play(game, "click ItemGridButton(Clone)[6]", "click 1990708721", "click _bottomButtonContainer/1990715880(Clone)[1]", "wait 0.5");
                Assert.Contains("\"1990708309\"", Last(output));
                Assert.Null(game.Player()["J"]);
                Assert.Equal(3, Guild(game, "Silver Hand").Members.Count);
            }
        }

        [Fact]
        public void TheLeaderAdmitsInvitesRanksGivesAndKicks()
        {
            using (Game game = Game.Primed())
            {
                RaiseCityHall(game);
                Play(game, Found);
                string output = Play(game, "click ItemGridButton(Clone)[4]", "wait 0.5", "click MemberListItem(Clone)[1]", "click 1990715880(Clone)[2]", "wait 0.5",
                    "click MemberListItem(Clone)[1]", "click 1990715880(Clone)[1]", "wait 0.5",
                    "click ItemGridButton(Clone)[3]", "type LabelInput Edd", "click SearchButton", "wait 0.5", "click MemberListItem(Clone)", "click 1990715880(Clone)[1]", "wait 0.5",
                    "click ItemGridButton(Clone)[2]", "wait 0.5", "click MemberListItem(Clone)", "click 1990715880(Clone)[1]", "wait 0.5",
                    "click Close", "click 1990684449", "click 1990666169", "wait 0.5", "click ItemGridButton(Clone)[2]",
                    "click GuildMemberRow(Clone)[2]", "click 1990715880(Clone)[4]", "click 1990669749(Clone)[3]", "wait 0.5",
                    "click GuildMemberRow(Clone)[2]", "click 1990715880(Clone)[1]", "wait 0.5",
                    "click GuildMemberRow(Clone)[2]", "click 1990715880(Clone)[5]", "click _bottomButtonContainer/1990715880(Clone)[1]", "wait 0.5");
                Assert.Contains("\"SH.GrowlMessages.ChangeGuildMemberLevelSuccess.001\"", output);
                Assert.Contains("\"SH.GrowlMessages.ChangeGuildMemberLevelSuccess.003\"", output);
                Assert.Contains("\"GUILD_MEMBER_KICKED\"", output);
                Assert.Contains("\"1990668822\"", Last(output));
                // The open pages follow: the invitation withdrawn leaves its list, Dara's row takes
                // her new rank, and she leaves the members when kicked.
                string[] screens = Game.Screens(output);
                // The indices count screens within this Play's output, so a command added or
                // removed earlier in the script shifts which screen each of these asserts reads.
                Assert.Contains("Rows/MemberListItem(Clone)", screens[22]);
                Assert.DoesNotContain("MemberListItem(Clone)", screens[23]);
                Assert.Contains("GuildMemberRow(Clone)[2]/Rank \"1990719653\"", screens[32]);
                Assert.DoesNotContain("GuildMemberRow(Clone)[2]", Last(output));
                // Where keeps the order in which codes were served, so the expected array checks
                // the sequence of requests. 909 is served twice, so the filter names it once while
                // the expected order holds both occurrences.
                Assert.Equal(new[] { 913, 907, 133, 908, 909, 910, 909, 921, 134, 914 }, game.Server.Answered.Where(c => new[] { 913, 907, 133, 908, 909, 910, 921, 134, 914 }.Contains(c)));
                GuildRecord guild = Guild(game, "Golden Shield");
                Assert.Single(guild.Members);
                Assert.DoesNotContain("K1W6", guild.Applicants);
                Assert.Empty(guild.Invited);
                JObject dara = game.Server.State.FindPlayer("K1W5").Player;
                Assert.Null(dara["J"]);
                // AZ.A is where the gift test finds claimable gifts, so a single entry here is the
                // one gift the leader gave before the kick.
                Assert.Single((JArray)dara["AZ"]["A"]);
            }
        }

        [Fact]
        public void TheLeaderSetsJoinTypeLowestLevelAndDescription()
        {
            using (Game game = Game.Primed())
            {
                RaiseCityHall(game);
                Play(game, Found);
                string output = Play(game, "click ItemGridButton(Clone)[6]", "click 1990707828", "click 1990670053(Clone)[2]", "wait 0.5",
                    "click 1990707740", "click 1990670053(Clone)[3]", "wait 0.5", "click 1990708686", "type sLabel Veterans only.", "click sClose", "wait 0.5");
                Assert.Contains("1990707828/1990702886/1990699542 \"1990685593\"", Last(output));
                JObject guild = Guild(game, "Golden Shield").Guild;
                Assert.Equal(1, (int)guild["I"]);
                Assert.Equal(2, (int)guild["J"]);
                Assert.Equal("Veterans only.", (string)guild["K"]);
                // The text dialog's confirm button saves the edit too.
                Play(game, "click ItemGridButton(Clone)[6]", "click 1990708686", "type sLabel Ask first.", "click sButtonConfirm", "wait 0.5");
                // The second Play signs in again, so this reads the description saved by
                // sButtonConfirm, not the earlier one saved through sClose.
                Assert.Equal("Ask first.", (string)Guild(game, "Golden Shield").Guild["K"]);
            }
        }

        [Fact]
        public void AGiftPassBringsGiftsThatTheGiftPageClaims()
        {
            using (Game game = Game.Primed())
            {
                // After joining, the gift pass goes through the first member row's first button,
                // and the gift page is then opened from the third grid entry.
                string output = Play(game, JoinSilverHand.Concat(new[] { "click ItemGridButton(Clone)[2]", "click GuildMemberRow(Clone)[1]", "click 1990715880(Clone)[1]", "wait 0.5",
                    "click ItemGridButton(Clone)[3]", "wait 0.2" }).ToArray());
                // The lord answers the gift pass (702), and the guild's gifts come by the guild push (703).
                Assert.Contains("\"1990682471\"", output);
                Assert.Contains("\"UI_290870\"", output);
                Assert.Contains("FriendGift_list/Rows/GiftListItem(Clone) (click)", Last(output));
                Assert.Single((JArray)Guild(game, "Silver Hand").Guild["T"]);
                // A new session opens the gift page and claims the single gift: the list empties,
                // AZ.A is emptied, and K ends at 150.
                output = game.Play(OpenGuild.Concat(new[] { "click ItemGridButton(Clone)[3]", "wait 0.2", "click GiftListItem(Clone)", "wait 0.5" }).ToArray());
                Assert.DoesNotContain("GiftListItem", Last(output));
                Assert.Empty((JArray)game.Player()["AZ"]["A"]);
                Assert.Equal(150, (long)game.Player()["K"]);
            }
        }

        [Fact]
        public void LordsOfTheFactionAreFoundAndAMemberMayNotInviteThem()
        {
            using (Game game = Game.Primed())
            {
                string output = Play(game, JoinSilverHand.Concat(new[] { "click ItemGridButton(Clone)[4]", "click ItemGridButton(Clone)[3]", "type LabelInput Al", "click SearchButton",
                    "type LabelInput Ald", "click SearchButton", "wait 0.5", "click MemberListItem(Clone)", "click 1990715880(Clone)[1]", "wait 0.2" }).ToArray());
                Assert.Contains("\"ERROR_SEARCH_TERM_TOO_SHORT\"", output);
                Assert.Contains("MemberListItem(Clone)/1990717835/Lord/Name \"Aldric\"", output);
                Assert.Contains("\"ERROR_GUILD_NO_PERMISSION\"", Last(output));
                Assert.Contains(133, game.Server.Answered);
                Assert.DoesNotContain(908, game.Server.Answered);
            }
        }
    }
}
