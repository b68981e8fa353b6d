/*
 * Drives the main menu game state. It builds one instance each of the menu, credits, help,
 * opening-cutscene and gameplay screens up front, then moves between them by exiting one screen
 * and adding another to the shared ScreenManager singleton. The public handlers are the callbacks
 * the screens invoke. Starting a game goes through the opening cutscene, whose finish callback
 * switches the game to the running state and adds the gameplay screen. Update only forwards input
 * to a control map, while Draw renders the menu screen directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Life_After_Death_Windows_Client.UI.Screens;

namespace Life_After_Death_Windows_Client
{
    public class MainMenuState : GameState
    {
        /// <summary>
        /// Taken from the game, so the menu screens and the control map share the same input
        /// source.
        /// </summary>
        private InputManager mInputManager;
        private ControlMap mControlMap;

        private UI.Screens.MainMenuScreen mMainMenuScreen;
        private GameplayScreen mGameplayScreen;
        private UI.Screens.CreditsScreen mCreditsScreen;
        private UI.Screens.HelpScreen mHelpScreen;
        private UI.Screens.CutsceneScreen mOpeningCutsceneScreen;

        /// <summary>
        /// Static handle to the menu screen built most recently, set in the constructor so code
        /// without a reference to this state can reach it.
        /// </summary>
        public static Life_After_Death_Windows_Client.UI.Screens.MainMenuScreen LastMainMenuScreen;

        public MainMenuState(LADGame game)
            : base(game)
        {
            mInputManager = game.getInputManager();
            mControlMap = new ControlMap();

            mMainMenuScreen = new Life_After_Death_Windows_Client.UI.Screens.MainMenuScreen(mInputManager, this);
            mGameplayScreen = new GameplayScreen();
            mCreditsScreen = new Life_After_Death_Windows_Client.UI.Screens.CreditsScreen(mInputManager, this);
            mHelpScreen = new Life_After_Death_Windows_Client.UI.Screens.HelpScreen(mInputManager, this);

            // The cutscene receives ExitOpeningCutsceneHandler as its completion callback, so the
            // move to gameplay is triggered from the cutscene rather than checked here.
            mOpeningCutsceneScreen = new Life_After_Death_Windows_Client.UI.Screens.CutsceneScreen(
                mInputManager, this, "opening", 6, this.ExitOpeningCutsceneHandler);

            LastMainMenuScreen = mMainMenuScreen;
        }

        public override void LoadContent()
        {
            // The cutscene's content is loaded explicitly, ahead of the base state's content.
            mOpeningCutsceneScreen.LoadContent();
            base.LoadContent();
        }

        public override void Reset()
        {
            // Adds the same menu screen instance created in the constructor; each Reset adds it
            // again rather than building a new one.
            ScreenManager.Instance.AddScreen(mMainMenuScreen, null);
        }

        public override void Update(GameTime gameTime)
        {
            mControlMap.HandleInput(mInputManager, gameTime);
        }

        public override void Draw()
        {
            // Draw receives no GameTime, so the game time stored by ScreenManager's last update is
            // passed to the menu screen instead.
            mMainMenuScreen.Draw(ScreenManager.GameTimeFromLastUpdate);

            Viewport GV = mGame.GraphicsDevice.Viewport;
            Vector2 curPos = new Vector2(GV.Width / 2, mGame.GraphicsDevice.Viewport.Height / 2);
        }

        // Event Handlers
        public void StartGameHandler()
        {
            ShowOpeningCutsceneHandler();
        }

        public void ShowOpeningCutsceneHandler()
        {
            // The menu is exited before the cutscene is added, and Start is called only once the
            // cutscene is on the screen stack.
            mMainMenuScreen.ExitScreen();
            ScreenManager.Instance.AddScreen(mOpeningCutsceneScreen, null);
            mOpeningCutsceneScreen.Start();
        }

        public void ShowClosingCutsceneHandler()
        {
        }

        public void ExitOpeningCutsceneHandler(CutsceneScreen cutsceneScreen)
        {
            mOpeningCutsceneScreen.ExitScreen();
            mMainMenuScreen.ExitScreen();
            
            // The running state is set first, and only then is the reused gameplay screen added.
            mGame.changeState(GameState.GAME_STATE_RUNNING);

            ScreenManager.Instance.AddScreen(this.mGameplayScreen, null);
        }

        public void ExitClosingCutsceneHandler()
        {
        }

        public void ShowCreditsHandler()
        {
            mMainMenuScreen.ExitScreen();
            ScreenManager.Instance.AddScreen(mCreditsScreen, null);
        }
        
        public void ExitCutsceneHandler() 
        {
            mMainMenuScreen.ExitScreen();
            mGame.changeState(GameState.GAME_STATE_RUNNING);
            // Unlike the opening-cutscene path, this one also calls Reset on whatever state
            // getCurGameState returns after the switch.
            mGame.getCurGameState().Reset();
            ScreenManager.Instance.AddScreen(this.mGameplayScreen, null);
        }

        public void ExitCreditsHandler()
        {
            mCreditsScreen.ExitScreen();
            ScreenManager.Instance.AddScreen(mMainMenuScreen, null);
            
        }

        public void ShowHelpHandler()
        {
            mMainMenuScreen.ExitScreen();
            // The help screen instance is reused, so its frame is reset before each showing.
            mHelpScreen.ResetHelpScreenFrame();
            ScreenManager.Instance.AddScreen(mHelpScreen, null);
        }

        public void ExitHelpHandler()
        {
            mHelpScreen.ExitScreen();
            ScreenManager.Instance.AddScreen(mMainMenuScreen, null);
        }

        public void ShowQuitGameHandler()
        {
            // Each quit request builds a fresh popup with an empty message and layers it on top of
            // the current screens.
            Life_After_Death_Windows_Client.UI.Screens.QuitMainMenuMenuScreen quitPopup = new Life_After_Death_Windows_Client.UI.Screens.QuitMainMenuMenuScreen("");
            ScreenManager.Instance.AddScreen(quitPopup, null);
        }
    }
}
