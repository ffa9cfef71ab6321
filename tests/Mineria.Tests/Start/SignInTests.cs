/*
 * Checks sign-in through the screen log and the server's record: the first answered request codes,
 * the accounts holding a device id, and player fields. Whole starts run through Game.Play, while
 * tests that act within one running client use Game.Start and Session.Run. Server conditions such
 * as a newer version, maintenance, a delay or a dropped connection are switched on for one block
 * with Game.With.
 */
using System.Linq;
using GameServer;
using Xunit;

namespace Mineria.Tests.Start
{
    /// <summary>The sign-in jobs (1-6) from the start: the player against the server stand-in.</summary>
    [Collection("Start")]
    public class SignInTests
    {
        [Fact]
        public void AFirstStartCreatesAnAccountAndTakesTheTutorialPath()
        {
            using (Game game = new Game())
            {
                string screen = game.Play("wait 4");
                Assert.Contains("scene 1990683766 MainScene", screen);
                Assert.Contains("\"CityIntro0\"", screen);
                // A new device is answered 7, 8 and then 10, where a stored player's third answer
                // is 9; its single account lands on T1.
                Assert.Equal(new[] { 7, 8, 10 }, game.Server.Answered.Take(3));
                Account account = Assert.Single(game.Server.State.Accounts, a => a.DeviceId != null);
                Assert.Equal("T1", account.Player.Continent());
            }
        }

        [Fact]
        public void AStoredPlayerIsSignedInAndShownTheCity()
        {
            using (Game game = new Game())
            {
                game.Play("wait 4");
                // The second start takes the player out of the tutorial; from then on it signs in.
                game.Play("wait 4");
                // Answers are cleared so the order checked below covers the third start only.
                game.Server.Answered.Clear();
                string screen = game.Play("wait 1.2", "wait 3");
                Assert.Contains("scene 1990683982 RegisterScene", screen);
                Assert.Contains("RegisterScene/LoadingBar", screen);
                Assert.Equal(new[] { 7, 8, 9 }, game.Server.Answered.Take(3));
                Assert.Contains("MainScene/1990697011/1990684449 (click)", screen);
                Assert.DoesNotContain("CityIntro0", screen);
                // Still one account: the stored device was signed in again, not registered anew.
                Assert.Single(game.Server.State.Accounts, a => a.DeviceId != null);
            }
        }
    
        [Fact]
        public void TheStoresReturnSignsInAgainAsAGuestShowsTheUnpaidResultAndGoesBack()
        {
            using (Game game = new Game())
            {
                // One Session keeps a single client running across the Run calls, so the store
                // command arrives mid-game.
                using (Game.Session player = game.Start())
                {
                    player.Run("wait 4");
                    game.Server.Answered.Clear();
                    player.Run("store gems_100");
                    string shown = player.Run("wait 1");
                    Assert.Contains("scene 1990627727 WP8IAPScene", shown);
                    Assert.Contains("_message \"billing unavailable: gems_100\"", shown);
                    // The store's return signs in again: 7 and 8 as before, then 138 where a
                    // stored player would get 9, and the purchase scene shows the unpaid result.
                    Assert.Equal(new[] { 7, 8, 138 }, game.Server.Answered.Take(3));
                    Assert.Contains("scene 1990683766 MainScene", player.Run("wait 4"));
                    Assert.Single(game.Server.State.Accounts, a => a.DeviceId != null);
                }
            }
        }

        [Fact]
        public void AnEmailIsBoundWithTheCodeSentToItAfterThePanelsOwnChecks()
        {
            using (Game game = new Game())
            {
                game.Play("wait 4");
                game.Play("wait 4");
                // The address is sent first, and the code the server issued is read from
                // account.Code and typed back. Then a three-letter value is refused, and the
                // second field must match the first before the confirming click binds the address.
                using (Game.Session player = game.Start())
                {
                    player.Run("wait 4");
                    player.Run("click 1990684449");
                    player.Run("click 1990666218");
                    // The address must pass the name pattern, hidden text 1990680028.
                    player.Run("type 1990699626 1990680028@example.org");
                    player.Run("wait 0.5");
                    Assert.Contains("1990700080", player.Run("click 1990700297/1990700305"));
                    player.Run("wait 0.5");
                    // Until the code is confirmed, the address waits in PendingEmail.
                    Account account = Assert.Single(game.Server.State.Accounts, a => a.DeviceId != null);
                    Assert.Equal("1990680028@example.org", account.PendingEmail);
                    player.Run("type 1990700334 " + account.Code);
                    Assert.Contains("\"1990700193\"", player.Run("type 1990700337 abc"));
                    player.Run("type 1990700337 secret1");
                    Assert.Contains("\"1990700101\"", player.Run("type 1990700248 secret2"));
                    player.Run("type 1990700248 secret1");
                    player.Run("wait 0.5");
                    player.Run("click 1990700256/1990700305");
                    string screen = player.Run("wait 0.5");
                    // Once confirmed, the address is the account's Email and is copied to the
                    // player's "Z".
                    Assert.Equal("1990680028@example.org", account.Email);
                    Assert.Equal("1990680028@example.org", (string)account.Player["Z"]);
                    Assert.DoesNotContain("1990700392", screen);
                }
            }
        }

        [Fact]
        public void ANewerVersionMaintenanceAndASlowServerShowTheirNotices()
        {
            using (Game game = new Game())
            {
                // Each Game.With block sets one server condition for its own plays on the same
                // Game, so the blocks run in order against the state the earlier ones left.
                Game.With("MINERIA_SERVER_VERSION", "9.9", () =>
                {
                    // A server version of 9.9 stops the sign-in with the version error, and the
                    // notice's button opens the server's client page over http.
                    string screen = game.Play("wait 3", "click 1990715880(Clone)");
                    Assert.Contains("\"ERROR_LOGIN_INVALID_VERSION\"", screen);
                    Assert.Contains("OpenURL " + game.Server.Url.Replace("ws://", "http://") + "client", screen);
                });
                Game.With("MINERIA_SERVER_MAINTENANCE", "now", () =>
                {
                    Assert.Contains("\"1990719009\"", game.Play("wait 3"));
                    // Under maintenance, no start gets far enough to create an account.
                    Assert.DoesNotContain(game.Server.State.Accounts, a => a.DeviceId != null);
                });
                Game.With("MINERIA_SERVER_DELAY", "1.5", () =>
                {
                    // While the config request waits, its channel's busy overlay covers the scene.
                    Assert.Contains("1990683852/1990676640T1 (panel)", game.Play("wait 3.5"));
                });
                Game.With("MINERIA_SERVER_MAINTENANCE", "soon", () =>
                {
                    // Signed in on K1 (a start more leaves the tutorial), the main screen counts down.
                    game.Play("wait 4");
                    // Any run of digits passes, since the countdown depends on the time.
                    Assert.Matches("1990697011/MaintenanceNotice/1990702965 \"\\d+\"", game.Play("wait 4"));
                });
            }
        }

        [Fact]
        public void ALostConnectionGoesBackThroughTheSplashAndSignsInAgain()
        {
            using (Game game = new Game())
            {
                using (Game.Session player = game.Start())
                {
                    string screen = null;
                    // MINERIA_SERVER_DROP of 10 is in force for this wait only.
                    Game.With("MINERIA_SERVER_DROP", "10", () => screen = player.Run("wait 3"));
                    // The -1 notice's button, beside the failed request's error box.
                    string notice = screen.Split('\n').Single(l => l.Contains("/_message \"1990676928\"")).Trim();
                    // The dialog's path is the notice line up to "/_message", so the button
                    // clicked is the one in the dialog that actually holds the notice.
                    notice = notice.Substring(0, notice.IndexOf("/_message"));
                    string after = player.Run("click " + notice + "/_bottomButtonContainer/1990715880(Clone)");
                    // Both outputs form the failure message, so a miss shows the whole exchange.
                    Assert.True(after.Contains("scene 1990684171"), screen + after);
                    // Signed in again, the player still meets the tutorial intro, and the one
                    // account is reused.
                    Assert.Contains("\"CityIntro0\"", player.Run("wait 5"));
                    Assert.Single(game.Server.State.Accounts, a => a.DeviceId != null);
                }
            }
        }
    }
}
