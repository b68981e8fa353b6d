/*
 * Drives the shared game from startup into a level. It waits for the running state to finish
 * loading, finds the main menu on the screen stack, starts a run, and then checks the current
 * state, the first level's id and that the player is still alive two seconds later.
 */
using System.Linq;
using Life_After_Death_Windows_Client.UI.Screens;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    [Collection("Game")]
    public class StartupTests
    {
        readonly GameFixture mFixture;

        public StartupTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void SplashAndLoadingLeadToTheMainMenuAndPlayStartsTheSandFactory()
        {
            LADGame game = mFixture.Game;
            // Every read goes through mFixture.OnGame, which hands the lambda's value back to the
            // assertion.
            Assert.True(mFixture.OnGame(() => mFixture.Running.IsFullyLoaded));
            Assert.True(mFixture.OnGame(() => game.screenManager.GetScreens().Any(s => s is MainMenuScreen)));

            mFixture.StartRun();
            Assert.True(mFixture.OnGame(() => game.CurGameState == mFixture.Running));
            Assert.Equal("sandfactory", mFixture.OnGame(() => mFixture.Running.GetWorld().GetCurLevel().LevelId));
            mFixture.WaitSeconds(2);
            Assert.False(mFixture.OnGame(() => mFixture.Running.GetPlayer().IsDead));
        }
    }
}
