/*
 * Drives the front end with simulated key presses through GameFixture, then checks which screen
 * ends up on top and what the sound and music are doing. Each test begins by going to the main
 * menu and Dispose returns there, so no test depends on another's end state. Two private
 * SoundManager fields are read by reflection: the list of playing instances, used to count live
 * sounds, and the sound bank. Tests change the bank only on the game thread and restore it in
 * finally blocks, so the shared game is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Life_After_Death_Windows_Client.UI.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>The front end driven from the keyboard: main menu, cutscene, help, credits, quit.</summary>
    [Collection("Game")]
    public class FrontEndTests : IDisposable
    {
        readonly GameFixture mFixture;

        public FrontEndTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>Each test leaves the game on the main menu, where it starts.</summary>
        public void Dispose()
        {
            mFixture.ToMainMenu();
        }

        static object Field(object owner, string name)
        {
            // GetField gives null for an unknown name, so a renamed field fails here with a
            // NullReferenceException.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Sound effects SoundManager has started and that are still playing.</summary>
        static int SoundsPlaying()
        {
            // Finished instances are not counted, so a count of zero means the last sound has
            // ended.
            return ((List<SoundEffectInstance>)Field(SoundManager.Controller, "mPlayingSounds"))
                .Count(s => s.State == SoundState.Playing);
        }

        [Fact]
        public void MainMenuSelectionWrapsBothWaysWithItsSound()
        {
            MainMenuScreen menu = mFixture.ToMainMenu();
            mFixture.Select(menu, 0);
            // The move sound is lengthened to 1 s of silence so that it is still playing when looked at.
            var bank = (Dictionary<string, SoundEffect>)Field(SoundManager.Controller, "m_dicSoundEffects");
            SoundEffect moveSound = bank["Main Menu select Switch"];
            // 44100 bytes of 16-bit mono at 22050 Hz is 22050 samples, which is one second of
            // silence.
            mFixture.OnGame(() => bank["Main Menu select Switch"] = new SoundEffect(new byte[44100], 22050, AudioChannels.Mono));
            try
            {
                // Waiting for silence first means the one sound playing afterwards is the one the
                // key press started.
                mFixture.WaitUntil(() => SoundsPlaying() == 0);
                mFixture.Press(Keys.Up);
                // Up from the first entry wraps to the last of four, index 3.
                Assert.True(mFixture.OnGame(() => menu.SelectedEntryIndex == 3 && SoundsPlaying() == 1));

                mFixture.WaitUntil(() => SoundsPlaying() == 0);
                mFixture.Press(Keys.Down);
                // Down from the last entry wraps back to 0.
                Assert.True(mFixture.OnGame(() => menu.SelectedEntryIndex == 0 && SoundsPlaying() == 1));
            }
            finally
            {
                mFixture.OnGame(() => bank["Main Menu select Switch"] = moveSound);
            }
        }

        [Fact]
        public void PlayGameShowsTheOpeningCutsceneAndItsLastPageStartsTheSandFactory()
        {
            mFixture.Select(mFixture.ToMainMenu(), 0);
            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<CutsceneScreen>();
            mFixture.Press(Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter);
            // Five presses page through the cutscene while the game is still in the main menu
            // state.
            Assert.True(mFixture.OnGame(() => mFixture.Top is CutsceneScreen && mFixture.Game.CurGameState is MainMenuState));

            mFixture.Press(Keys.Enter);
            // The sixth press starts the run, and the wait covers level loading.
            mFixture.WaitUntil(() => mFixture.Game.CurGameState == mFixture.Running && !mFixture.Running.IsLoadingLevel);
            Assert.Equal("sandfactory", mFixture.OnGame(() => mFixture.Running.GetWorld().GetCurLevel().LevelId));
            // Only a main menu screen that is already exiting may remain.
            Assert.False(mFixture.OnGame(() => mFixture.Game.screenManager.GetScreens().Any(s => s is CutsceneScreen || s is MainMenuScreen && !s.IsExiting)));
        }

        [Fact]
        public void HelpPagesThroughFourPagesAndReturnsToTheMainMenu()
        {
            mFixture.Select(mFixture.ToMainMenu(), 2);
            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<HelpScreen>();
            // Three presses, one of them Escape, still leave help on top; the fourth closes it.
            mFixture.Press(Keys.Enter, Keys.Escape, Keys.Enter);
            Assert.True(mFixture.OnGame(() => mFixture.Top is HelpScreen));
            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<MainMenuScreen>();
        }

        [Fact]
        public void CreditsOpensAndReturnsToTheMainMenu()
        {
            mFixture.Select(mFixture.ToMainMenu(), 1);
            mFixture.Press(Keys.Enter);
            mFixture.WaitTop<CreditsScreen>();
            mFixture.Press(Keys.Escape);
            mFixture.WaitTop<MainMenuScreen>();
        }

        [Fact]
        public void EscOnTheMainMenuAsksToQuitNoReturnsAndYesEndsTheProgram()
        {
            mFixture.ToMainMenu();
            mFixture.Press(Keys.Escape);
            mFixture.WaitTop<QuitMainMenuMenuScreen>();
            // Down moves to the second choice, which goes back to the menu.
            mFixture.Press(Keys.Down, Keys.Enter);
            mFixture.WaitTop<MainMenuScreen>();

            // Exit selected on the menu asks too; Yes asks the game to end, which is cancelled here
            // so that the other tests keep their game.
            bool exiting = false;
            // Cancelling in the Exiting handler keeps the shared game open, and the flag records
            // that Yes asked it to close.
            EventHandler<ExitingEventArgs> keep = (sender, e) => { exiting = true; e.Cancel = true; };
            mFixture.OnGame(() => mFixture.Game.Exiting += keep);
            try
            {
                // Entry 3 is Exit; Enter on the quit screen takes its default choice, which ends
                // the program.
                mFixture.Select(mFixture.OnGame(() => (MainMenuScreen)mFixture.Top), 3);
                mFixture.Press(Keys.Enter);
                mFixture.WaitTop<QuitMainMenuMenuScreen>();
                mFixture.Press(Keys.Enter);
                mFixture.WaitUntil(() => exiting);
            }
            finally
            {
                // Removed on the game thread, where it was added.
                mFixture.OnGame(() => mFixture.Game.Exiting -= keep);
            }
        }

        [Fact]
        public void AnEffectPlaysOnceWithTheGivenSettingsAndMusicStartsAtTheGivenPosition()
        {
            var sounds = (List<SoundEffectInstance>)Field(SoundManager.Controller, "mPlayingSounds");
            var bank = (Dictionary<string, SoundEffect>)Field(SoundManager.Controller, "m_dicSoundEffects");
            mFixture.OnGame(() =>
            {
                // A one-second silent tone that is removed in finally whether or not the asserts
                // pass.
                bank["Test tone"] = new SoundEffect(new byte[44100], 22050, AudioChannels.Mono);
                try
                {
                    int playing = SoundsPlaying();
                    SoundManager.Controller.PlaySound("Test tone", 0.5f, 0.25f, -0.5f);
                    Assert.Equal(playing + 1, SoundsPlaying());
                    // The newest instance is last in the list.
                    SoundEffectInstance played = sounds.Last();
                    Assert.Equal((0.5f, 0.25f, -0.5f), (played.Volume, played.Pitch, played.Pan));
                }
                finally
                {
                    bank.Remove("Test tone");
                }
                // After starting one second in, the play position is at least one second.
                SoundManager.Controller.ChangeMusic("Level1Music", TimeSpan.FromSeconds(1));
                Assert.True(MediaPlayer.PlayPosition >= TimeSpan.FromSeconds(1));
            });
        }

        [Fact]
        public void ChangeStateSwitchesToTheIndexedStateWithItsMusic()
        {
            LADGame game = mFixture.Game;
            mFixture.OnGame(() =>
            {
                // changeState returns the new state object, so its type shows which index maps to
                // which state.
                Assert.IsType<GameWonState>(game.changeState(GameState.GAME_STATE_WON));
                // Game over stops the music and, without a reset, leaves the screens as they are.
                int screens = game.screenManager.GetScreens().Length;
                // With false, the screen count stays the same and the music is paused.
                Assert.IsType<GameOverState>(game.changeState(GameState.GAME_STATE_GAMEOVER, false));
                Assert.Equal(screens, game.screenManager.GetScreens().Length);
                Assert.Equal(MediaState.Paused, MediaPlayer.State);

                Assert.IsType<MainMenuState>(game.changeState(GameState.GAME_STATE_MAINMENU));
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // The main menu plays its own track again and shows the main menu screen.
                Assert.Equal("The Airhunter-allpowerallthetimeeee", MediaPlayer.Queue.ActiveSong.Name);
                Assert.IsType<MainMenuScreen>(mFixture.Top);
            });
            // StartRun switches to the running state, which changes to the level's music.
            mFixture.StartRun();
            Assert.Same(mFixture.Running, mFixture.OnGame(() => game.CurGameState));
            Assert.Equal("Level1Music", mFixture.OnGame(() => MediaPlayer.Queue.ActiveSong.Name));
        }
    }
}
