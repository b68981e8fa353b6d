using System;
using System.Linq;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    /// <summary>
    /// Pause overlay drawn over the game. Resume and cancel unpause the running state, while help
    /// and quit push further screens.
    /// </summary>
    class PausePopupMenuScreen : MenuScreen
    {
        string message;

        Texture2D mPauseMenuTexture;

        Texture2D mPauseSelectionIcon;

        InputManager mInputManager;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        public PausePopupMenuScreen(string message, InputManager inputManager)
            : base("Paused", MenuScrollDirection.MenuScrollVertical)
        {
            this.message = message;
            this.mInputManager = inputManager;

            // As a popup, the screens beneath it keep drawing, which the back-buffer fade below
            // relies on.
            IsPopup = true;

            mMenuMoveSound = "Arcade Beep 03";  // override move sound (from default in base)
            mMenuSelectSound = "Arcade Beep 04"; // override select sound (from default in base)

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // The content must be loaded before the entries are built, because each entry takes
            // the selection icon.
            LoadContent();
            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new PauseMenuEntry("Resume Game", mPauseSelectionIcon);
            MenuEntry helpMenuEntry = new PauseMenuEntry("Help/Controls", mPauseSelectionIcon);
            MenuEntry quitGameMenuEntry = new PauseMenuEntry("Quit Game", mPauseSelectionIcon);
            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(quitGameMenuEntry);
        }
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            GameState s = LADGame.Game.CurGameState;
            // Unpausing happens only if the game is currently paused, so closing twice cannot
            // re-pause it.
            if (s is GameRunningState)
            {
                // if we are paused while we press cancel, go ahead and unpause the game
                if (((GameRunningState)s).IsPaused())
                    ((GameRunningState)s).TogglePaused();
            }
            base.OnCancel(playerIndex);
        }
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            QuitPopupMenuScreen s = new QuitPopupMenuScreen("");

            this.ScreenManager.AddScreen(s, ControllingPlayer);
        }

        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            HelpScreen s = new HelpScreen(mInputManager);

            s.ResetHelpScreenFrame();

            this.ScreenManager.AddScreen(s, ControllingPlayer);
        }

        void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GameState s = LADGame.Game.CurGameState;
            // The pause is toggled here, then OnCancel checks IsPaused, so the game is unpaused
            // only once.
            if (s is GameRunningState)
                ((GameRunningState)s).TogglePaused();

            OnCancel(sender, e);
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen m = (MessageBoxScreen)sender;

            // The three screens closed here are expected to be the message box and the menus
            // opened beneath it.
            if (m != null)
            {
                // exit all other menu screens that were open
                ScreenManager.Instance.ExitLastScreens(3);
            }

            LADGame.Game.changeState(GameState.GAME_STATE_MAINMENU);
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            mPauseMenuTexture = LADGame.Game.Content.Load<Texture2D>("Sprites\\UI\\Menus\\Pause\\PAUSE_simple");

            mPauseSelectionIcon = LADGame.Game.Content.Load<Texture2D>("Sprites\\UI\\Menus\\Pause\\PAUSE_blue");
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch gSpriteBatch = ScreenManager.SpriteBatch;
            SpriteFont gFont = ScreenManager.Font;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            Vector2 textureSize = new Vector2(mPauseMenuTexture.Width, mPauseMenuTexture.Height);
            // center point on the screen
            Vector2 position = (viewportSize - textureSize) / 2;

            // Darken down any other screens that were drawn beneath the pause screen
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);

            // draw the overall menu
            LADGame.Game.SpriteBatch.Draw(mPauseMenuTexture, position, new Color(255, 255, 255, (int)TransitionAlpha));

            // Place end slot in the center of the transition cycle
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            if (ScreenState == ScreenState.TransitionOn) position.X -= transitionOffset * 256;
            else position.X += transitionOffset * 512;

            // draw each entry in the pause menu
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, gameTime);

                position.Y += menuEntry.GetHeight(this);
            }
        }
        /// <summary>
        /// Helper class represents a single entry in a MenuScreen. By default this
        /// class draws the entry's text string, but it can be subclassed to display
        /// whatever content is wanted for the entry.
        /// </summary>
        public class PauseMenuEntry : MenuEntry
        {
            // need this extra argument on the entry constructor for selection screen
            Texture2D mPauseSelectionIcon;

            public PauseMenuEntry(string entryName, Texture2D selectionIcon)
                : base(entryName)
            {
                mPauseSelectionIcon = selectionIcon;
            }
        

            public override void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime) 
            {
                if (isSelected)
                {
                    // Only the selection icon is drawn, and the entry text is not. The 115,66
                    // offset aligns the icon with the baked-in menu texture.
                    LADGame.Game.SpriteBatch.Draw(mPauseSelectionIcon, position + new Vector2(115, 66), new Color(255, 255, 255));
                }
            }
            public override int GetHeight(MenuScreen screen)
            {
                // Entries are spaced by the icon height plus an 8 px gap.
                return mPauseSelectionIcon.Height + 8;
            }
            
        }
    }
}
