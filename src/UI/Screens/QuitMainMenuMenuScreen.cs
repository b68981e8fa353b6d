#region File Description
//-----------------------------------------------------------------------------
// QuitMainMenuMenuScreen.cs
//
// This screen is added on top of the MainMenubackground screen and is used to take the user to quit the game main menu.
// It is based off the MessageBoxScreen example, but rewritten to allow a few design ascics and to give custom output
// messages.
//

#endregion

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;
using Life_After_Death_Windows_Client;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    /// <summary>
    /// A popup message box screen, used to display simple messages to the user.
    /// </summary>
    class QuitMainMenuMenuScreen : MenuScreen
    {
        #region Fields

        string message;

        Texture2D mQuitMenuTexture;
        Texture2D mQuitSelectionIcon;
        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="message">The Message to display on the popup dialog box to the user</param>
        public QuitMainMenuMenuScreen(string message)
            : base("Quit", MenuScrollDirection.MenuScrollVertical)
        {
            this.message = message;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Content is loaded before the entries are built, because each entry keeps the icon
            // reference it is given here; building them first would hand them a null texture.
            LoadContent();

            // Both entries share the same selection icon, so they only differ in the handler
            // attached below.
            MenuEntry QuitMenuEntry = new QuitMenuEntry("Yes", mQuitSelectionIcon);
            MenuEntry NoMenuEntry = new QuitMenuEntry("No", mQuitSelectionIcon);

            //hook up menu event handlers
            QuitMenuEntry.Selected += YesQuitGameMenuEntrySelected;
            NoMenuEntry.Selected += NoQuitGameMenuEntrySelected;

            //Add entries to the menu
            MenuEntries.Add(QuitMenuEntry);
            MenuEntries.Add(NoMenuEntry);
        }

        #region Handle Input

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
        }

        void NoQuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // No goes through the menu screen's own cancel handling, the same path as the cancel
            // input.
            OnCancel(sender, e);
        }

        void YesQuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Yes ends the whole game at once and raises neither Accepted nor Cancelled.
            this.ScreenManager.Game.Exit();
        }

        #endregion

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            mQuitMenuTexture = LADGame.Game.Content.Load<Texture2D>("Sprites\\UI\\Menus\\QuitMainMenu\\QuitMainMenu");
            mQuitSelectionIcon = LADGame.Game.Content.Load<Texture2D>("Sprites\\UI\\Menus\\Quit\\QUIT_blue");
        }

        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = this.ScreenManager.Font;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            // The 366 by 314 size centres the popup; on a 1280 by 720 viewport the first entry
            // starts at (457, 203).
            Vector2 origSize = new Vector2(366, 314);
            Vector2 position = new Vector2((viewportSize.X / 2 - origSize.X / 2), (viewportSize.Y / 2 - origSize.Y / 2));

            // Fade the popup alpha during transitions.
            this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Color color = new Color(255, 255, 255, (int)TransitionAlpha);
            // The backdrop texture is drawn at the screen origin, so it fades but does not slide
            // with the entries.
            LADGame.Game.SpriteBatch.Draw(mQuitMenuTexture, new Vector2(0, 0), new Color(255, 255, 255, (int)TransitionAlpha));

            // Draw the menu entries in this screen.

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
            {
                // Squaring the position keeps the offset small near rest. At position 0.5 the
                // entries sit 64 pixels left while coming on, or 128 pixels right while going off.
                position.X -= transitionOffset * 256;
            }
            else
            {
                position.X += transitionOffset * 512;
            }

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, gameTime);

                // Each entry is placed one icon height plus 19 below the last, so the spacing
                // follows the icon size rather than the font.
                position.Y += menuEntry.GetHeight(this);
            }
        }

        /// <summary>
        /// A menu entry specifically for the Quit Menu
        /// </summary>
        public class QuitMenuEntry : MenuEntry
        {
            private Texture2D mQuitSelectionIcon;
            public QuitMenuEntry(string entryName, Texture2D selectionIcon)
                : base(entryName)
            {
                mQuitSelectionIcon = selectionIcon;

            }

            public override void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
            {
                if (isSelected)
                {
                    // Only the selected entry draws anything: its icon at a fixed offset of (42,
                    // 182). The entry text itself is never drawn.
                    LADGame.Game.SpriteBatch.Draw(mQuitSelectionIcon, position + new Vector2(42, 182), new Color(255, 255, 255));
                }
            }

            /// <summary>
            /// Queries how much space this menu entry requires.
            /// </summary>
            public override int GetHeight(MenuScreen screen)
            {
                return mQuitSelectionIcon.Height + 19;  //19 - is an offset to compensate for Y test at inital parent instance capture
            }

        }
    }
}
