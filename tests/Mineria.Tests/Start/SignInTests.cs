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
                game.Server.Answered.Clear();
                string screen = game.Play("wait 1.2", "wait 3");
                Assert.Contains("scene 1990683982 RegisterScene", screen);
                Assert.Contains("RegisterScene/LoadingBar", screen);
                Assert.Equal(new[] { 7, 8, 9 }, game.Server.Answered.Take(3));
                Assert.Contains("MainScene/1990697011/1990684449 (click)", screen);
                Assert.DoesNotContain("CityIntro0", screen);
                Assert.Single(game.Server.State.Accounts, a => a.DeviceId != null);
            }
        }
    }
}
