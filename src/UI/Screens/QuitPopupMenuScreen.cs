/*
 * Yes/No confirmation popup, shown over other screens, for quitting back to the main menu. The
 * constructor loads the window and selection textures first, then builds two entries that share
 * the selection icon and wires each to a handler. No cancels the popup through the menu screen's
 * cancel path; Yes exits the screens below it and switches the game to the main menu state. Draw
 * dims what is beneath, draws the window texture, slides the entry positions with the screen
 * transition, and lets each entry draw only its highlight when selected.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    class QuitPopupMenuScreen : MenuScreen
    {
        string message;
        Texture2D mQuitMenuTexture = null;
        Texture2D mQuitSelectionIcon = null;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        public QuitPopupMenuScreen(string message) : base("Quit", MenuScrollDirection.MenuScrollVertical)
        {
            this.message = message;

            // The popup flag leaves the screens beneath still drawn, and Draw then darkens them.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Must run before the entries are built. QuitMenuEntry keeps the icon reference it is
            // handed, so a later load would leave both entries holding a null icon, and GetHeight
            // would fail.
            LoadContent();

            // Add menu entries
            MenuEntry yesEntry = new QuitMenuEntry("Yes", mQuitSelectionIcon);
            MenuEntry noEntry = new QuitMenuEntry("No", mQuitSelectionIcon);

            yesEntry.Selected += YesQuitGameMenuEntrySelected;
            noEntry.Selected += NoQuitGameMenuEntrySelected;

            MenuEntries.Add(yesEntry);
            MenuEntries.Add(noEntry);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
        }

        void NoQuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Sends No through the base menu's cancel path, the same one used when backing out of
            // the menu.
            OnCancel(sender, e);
        }

        void YesQuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Removes the top three screens before switching to the main menu.
            Life_After_Death_Windows_Client.ScreenManager.Instance.ExitLastScreens(3);
            // The game state changes only after the screens have been exited.
            LADGame.Game.changeState(GameState.GAME_STATE_MAINMENU);
            return;
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            mQuitMenuTexture = LADGame.Game.Content.Load<Texture2D>("Sprites\\UI\\Menus\\Quit\\QUIT");
            mQuitSelectionIcon = LADGame.Game.Content.Load<Texture2D>("Sprites\\UI\\Menus\\Quit\\QUIT_blue");
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            // A fixed window size used to centre the menu origin; on a 1280 by 720 viewport, the
            // origin is (640 - 183, 360 - 157) = (457, 203).
            Vector2 titleSize = new Vector2(366, 314);
            Vector2 titleOrigin = new Vector2(titleSize.X / 2, titleSize.Y / 2);
            Vector2 titlePosition = new Vector2(viewportSize.X / 2-titleOrigin.X, viewportSize.Y / 2-titleOrigin.Y);

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Color colorFade = new Color(255, 255, 255, (int)TransitionAlpha);

            // Draw the Quit Window
            LADGame.Game.SpriteBatch.Draw(mQuitMenuTexture, new Vector2(0, 0), new Color(255, 255, 255, (int)TransitionAlpha));

            // Squaring TransitionPosition eases the slide. At 0.5 the offset is 0.25, which moves
            // the entries 64 pixels left while transitioning on, or 128 pixels right while
            // transitioning off.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Transition from off to on.
            if (ScreenState == ScreenState.TransitionOn)
                titlePosition.X -= transitionOffset * 256;
            else
                titlePosition.X += transitionOffset * 512;

            // Position the menu at a proper spot
            Vector2 menuPositionToUse = titlePosition;

            // Draw the menu entries in this screen.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Entries stack downward from the shifted origin, each advancing by its own
                // GetHeight.
                MenuEntry menuEntry = menuEntries[i];
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntry.Draw(this, menuPositionToUse, isSelected, gameTime);
                menuPositionToUse.Y += menuEntry.GetHeight(this);
            }

        }

        public class QuitMenuEntry : MenuEntry
        {
            Texture2D mQuitSelectionIcon;

            public QuitMenuEntry(string entryName, Texture2D selectionIcon)
                : base(entryName)
            {
                mQuitSelectionIcon = selectionIcon;
            }

            public override void Draw(MenuScreen screen, Vector2 position, bool isSelected, GameTime gameTime)
            {
                // Unselected entries draw nothing, so the entry's name is never drawn here; only
                // the highlight icon, offset (42, 182) from the entry position, marks the choice.
                if (isSelected)
                {
                    LADGame.Game.SpriteBatch.Draw(mQuitSelectionIcon, position + new Vector2(42, 182) , new Color(255,255,255));

                }
            
            }

            public override int GetHeight(MenuScreen screen)
            {
                // Each entry takes the icon's height plus 19 pixels, so the second entry's
                // highlight sits that far below the first.
                return mQuitSelectionIcon.Height + 19;
            }
        }
    }
}
