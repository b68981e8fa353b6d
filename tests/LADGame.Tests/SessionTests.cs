/*
 * Drives a full game run through the shared GameFixture by sending key presses and waiting for
 * screens, and it checks what the running state, the popups and the end-of-run screens show.
 * Game-side reads and writes go through mFixture.OnGame, and the tests wait on screens with
 * WaitTop or WaitUntil. Each test begins from the main menu, and Dispose returns there, so the
 * tests can share one game instance. Private score data is read by reflection where no public
 * accessor is used.
 */
using System;
using System.Linq;
using System.Reflection;
using Life_After_Death_Windows_Client.UI.Screens;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>The run's own screens from the keyboard: pause, quit to the menu, game over, game won.</summary>
    [Collection("Game")]
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// Shared by every class in the "Game" collection, so the game, its states and its screens
        /// outlive a single test.
        /// </summary>
        readonly GameFixture mFixture;

        public SessionTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>Each test leaves the game on the main menu, where it starts.</summary>
        public void Dispose()
        {
            mFixture.ToMainMenu();
        }

        /// <summary>
        /// Reads the private instance field mPlayerScore from whichever state is passed (here
        /// GameOverState or GameWonState), so it depends on that field name existing on the state's
        /// own type.
        /// </summary>
        static Player.PlayerScore ScoreShown(GameState state)
        {
            return (Player.PlayerScore)state.GetType()
                .GetField("mPlayerScore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(state);
        }

        /// <summary>Starts a fresh run from the main menu and waits for the first wave's tip.</summary>
        void StartRunWithTip()
        {
            mFixture.PlayGame();
            EnemyWaveController waves = mFixture.Running.GetWorld().WaveController;
            // The wait ends once the first wave has run for over a second of game time, at which
            // point the test expects the tip overlay to be up.
            mFixture.WaitUntil(() => waves.WaveCount == 1
                && ScreenManager.GameTimeFromLastUpdate.TotalGameTime.TotalSeconds - waves.GetWaveStartTime() > 1);
            Assert.True(mFixture.OnGame(() => mFixture.Running.GetTipOverlay().IsVisible()));
        }

        [Fact]
        public void EscPausesOnlyWithoutATipOrCrystalAndThePausePopupResumesAndShowsHelp()
        {
            GameRunningState running = mFixture.Running;
            StartRunWithTip();
            mFixture.Press(Keys.Escape);
            // With a tip showing, Esc only dismisses the tip; it must not also pause.
            Assert.False(mFixture.OnGame(() => running.IsPaused() || running.GetTipOverlay().IsVisible()));
            // A safe-point crystal refuses pausing too; the same Esc leaves the safe point.
            World world = running.GetWorld();
            mFixture.OnGame(() => world.WaveController.SpawnSafePointCrystal("", SafePointMenu.SafePointMenuType.Powerup));
            mFixture.Press(Keys.Escape);
            Assert.False(mFixture.OnGame(() => running.IsPaused() || world.HasSafePointCrystal()));

            // Now neither a tip nor a crystal is present, so this Esc is the one that opens the
            // pause popup.
            mFixture.Press(Keys.Escape);
            mFixture.WaitTop<PausePopupMenuScreen>();
            Assert.True(mFixture.OnGame(() => running.IsPaused()));
            // The world stands still: holding Right does not move the player.
            float x = mFixture.OnGame(() => running.GetPlayer().Position.X);
            mFixture.KeyDown(Keys.Right);
            mFixture.WaitSeconds(0.5);
            mFixture.KeyUp(Keys.Right);
            // Exact float equality holds only if no update moved the player while paused.
            Assert.Equal(x, mFixture.OnGame(() => running.GetPlayer().Position.X));

            // Help/Controls from the pause menu pages through its four pages back to the popup.
            mFixture.Press(Keys.Down, Keys.Enter);
            mFixture.WaitTop<HelpScreen>();
            mFixture.Press(Keys.Enter, Keys.Enter, Keys.Enter, Keys.Escape);
            mFixture.WaitTop<PausePopupMenuScreen>();
            // Up then Enter returns to the first entry, which resumes the game and closes the
            // popup.
            mFixture.Press(Keys.Up, Keys.Enter);
            mFixture.WaitUntil(() => !running.IsPaused() && !(mFixture.Top is PausePopupMenuScreen));

            mFixture.Press(Keys.Escape);
            mFixture.WaitTop<PausePopupMenuScreen>();
            // Esc on the popup resumes just as the resume entry does.
            mFixture.Press(Keys.Escape);
            mFixture.WaitUntil(() => !running.IsPaused() && !(mFixture.Top is PausePopupMenuScreen));
        }

        [Fact]
        public void QuitGameYesReturnsToTheMainMenuAndPlayGameStartsAFreshRun()
        {
            GameRunningState running = mFixture.Running;
            StartRunWithTip();
            mFixture.OnGame(() => running.GetPlayer().Score = 500);
            // The first Esc clears the first wave's tip and the second Esc pauses.
            mFixture.Press(Keys.Escape, Keys.Escape);
            mFixture.WaitTop<PausePopupMenuScreen>();
            // Up from the popup's initial selection reaches the entry that opens
            // QuitPopupMenuScreen, and Enter there accepts its default choice.
            mFixture.Press(Keys.Up, Keys.Enter);
            mFixture.WaitTop<QuitPopupMenuScreen>();
            mFixture.Press(Keys.Enter);
            MainMenuScreen menu = mFixture.WaitTop<MainMenuScreen>();
            Assert.IsType<MainMenuState>(mFixture.OnGame(() => mFixture.Game.CurGameState));

            // Play Game again: the run starts over and can pause.
            mFixture.Select(menu, 0);
            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<CutsceneScreen>();
            // Esc skips the opening cutscene.
            mFixture.Press(Keys.Escape);
            // The same GameRunningState object is reused for the new run, so the reset is proven
            // by the score dropping from 500 back to 0.
            mFixture.WaitUntil(() => mFixture.Game.CurGameState == running && !running.IsLoadingLevel);
            Assert.Equal(0, mFixture.OnGame(() => running.GetPlayer().Score));
            Assert.False(mFixture.OnGame(() => running.IsPaused()));
            // The wait gives the new wave time to show its tip, which the first of the next two
            // Esc presses dismisses.
            mFixture.WaitSeconds(1.5);
            mFixture.Press(Keys.Escape, Keys.Escape);
            mFixture.WaitTop<PausePopupMenuScreen>();
        }

        [Fact]
        public void DeathLeadsToGameOverWithTheScoreAndEnterReturnsToTheMainMenu()
        {
            mFixture.PlayGame();
            mFixture.OnGame(() =>
            {
                mFixture.Running.GetPlayer().Score = 1234;
                // 9999 damage is meant to kill the player outright, and the transition to
                // GameOverState is given up to 10 to happen.
                mFixture.Running.GetPlayer().DoDamage(9999);
            });
            mFixture.WaitUntil(() => mFixture.Game.CurGameState is GameOverState, 10);
            Assert.Equal(1234, mFixture.OnGame(() => ScoreShown(mFixture.Game.CurGameState).BaseScore));

            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<MainMenuScreen>();
            Assert.IsType<MainMenuState>(mFixture.OnGame(() => mFixture.Game.CurGameState));
        }

        [Fact]
        public void FinalWaveShowsTheClosingCutsceneThenTheScoresThenCreditsAndTheMenu()
        {
            mFixture.PlayGame();
            World world = mFixture.Running.GetWorld();
            mFixture.OnGame(() =>
            {
                mFixture.Running.GetPlayer().Score = 100;
                mFixture.Running.GetPlayer().SetPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 600);
                // Runs the FinalWave action directly instead of playing every wave, and the state
                // switches to GameWonState within the same call.
                new WaveRule.WaveRuleAction(WaveRule.WaveRuleAction.WaveRuleActionType.FinalWave, 1, 1, 1, false, "", "", null)
                    .executeAction(world, world.WaveController, null);
            });
            Assert.IsType<GameWonState>(mFixture.OnGame(() => mFixture.Game.CurGameState));
            mFixture.WaitTop<CutsceneScreen>();
            // Three Enters leave the closing cutscene still on top, and the fourth ends it.
            mFixture.Press(Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.True(mFixture.OnGame(() => mFixture.Top is CutsceneScreen));
            mFixture.Press(Keys.Enter);
            mFixture.WaitUntil(() => !mFixture.Game.screenManager.GetScreens().Any(s => s is CutsceneScreen));

            Player.PlayerScore score = mFixture.OnGame(() => ScoreShown(mFixture.Game.CurGameState));
            // Base 100 is the score that was set, survival 2000 is the value for a run with no
            // damage taken, execution 500 is the 600 DeathEnergy minus the 500 threshold, and the
            // total is 100 + 2000 + 500 = 2600.
            Assert.Equal(new[] { 100, 2000, 500, 2600 },
                new[] { score.BaseScore, score.SurvivalScore, score.ExecutionScore, score.TotalScore });

            // Esc leaves the score screen for the credits, and Enter on the credits goes back to
            // the menu.
            mFixture.Press(Keys.Escape);
            mFixture.WaitTop<CreditsScreen>();
            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<MainMenuScreen>();
            Assert.IsType<MainMenuState>(mFixture.OnGame(() => mFixture.Game.CurGameState));
        }

        [Fact]
        public void GameWonScoresClampSurvivalAndCountOnlyDeathEnergyOver500()
        {
            mFixture.StartRun();
            Player.PlayerScore score = mFixture.OnGame(() =>
            {
                Player player = mFixture.Running.GetPlayer();
                player.SetPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 400);
                player.DoDamage(20);
                return player.GetScore();
            });
            // With 20 damage taken, survival drops to 1970, and 400 DeathEnergy is not over 500,
            // so execution is 0. The total equals survival, so this fresh run's base is 0.
            Assert.Equal(new[] { 1970, 0, 1970 }, new[] { score.SurvivalScore, score.ExecutionScore, score.TotalScore });

            score = mFixture.OnGame(() =>
            {
                Player player = mFixture.Running.GetPlayer();
                // Thirty hits of 50 with a health reset after each keep the player alive while the
                // damage taken keeps growing, so survival must stop at 0 and not go negative.
                for (int i = 0; i < 30; i++)
                {
                    player.DoDamage(50);
                    player.ResetHealth();
                }
                return player.GetScore();
            });
            Assert.Equal(0, score.SurvivalScore);
        }
    }
}
