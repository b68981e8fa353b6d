#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;
#endregion

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        /// <summary>
        /// Enum to specify the direction vertical menus will be scrolling.
        /// </summary>
        public enum MenuScrollDirection
        {
            MenuScrollVertical,
            MenuScrollHorizontal
        }

        /// <summary>
        /// Entrys in the menu.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Gets the index of the currently selected menu entry.
        /// </summary>
        public int SelectedEntryIndex
        {
            get { return selectedEntry; }
        }

        protected int selectedEntry;
        private string menuTitle;
        private MenuScrollDirection menuScrolling;

        /// <summary>
        /// Sound to play when the currently selected menu entry is changed.
        /// </summary>
        protected string mMenuMoveSound;

        /// <summary>
        /// Sound to play when a menu entry is selected.
        /// </summary>
        protected string mMenuSelectSound;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="menuTitle">The title of the menu</param>
        /// <param name="menuScrollDirection">The direction the menu's entries scroll</param>
        public MenuScreen(string menuTitle, MenuScrollDirection menuScrollDirection)
        {
            this.menuTitle = menuTitle;
            this.menuScrolling = menuScrollDirection;

            // Both transitions take half a second; Draw reads TransitionPosition to slide the
            // entries.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            mMenuMoveSound = "";
            mMenuSelectSound = "";
        }

        //End of constructor


        // Handler for when the user has chosen a menu entry.
        protected virtual void OnSelectEntry(int entryIndex,
                                                    PlayerIndex playerIndex)
        {
            // entryIndex is ignored; the current selectedEntry is activated.
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Handle user input.
        /// 
        /// @param input Class containing the game pad and keyboard
        /// </summary>
        public override void HandleInput(InputState input)
        {

            // Input is ignored during transitions so a screen sliding on or off can't be driven.
            if (ScreenState != Life_After_Death_Windows_Client.ScreenState.Active)
            {
                return;
            }

            if (input.IsMenuUp(menuScrolling, ControllingPlayer))
            {
                // Selection wraps both ways. With an empty menu, moving up sets -1 and selecting
                // would throw.
                selectedEntry--;

                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
                // An empty sound name means silence.
                if (mMenuMoveSound != "")
                {
                    SoundManager.Controller.PlaySound(mMenuMoveSound);
                }
            }

            if (input.IsMenuDown(menuScrolling, ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
                if (mMenuMoveSound != "")
                {
                    SoundManager.Controller.PlaySound(mMenuMoveSound);
                }
            }

            PlayerIndex playerIndex;

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Select takes priority, so cancel is checked only when no select was pressed this
                // frame.
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        } // End of HandleInput

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        } // End of OnCancel


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        } // End of OnCancel

        /// <summary>
        /// Allows the screen the chance to update itself.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Entries are only highlighted while this screen is active, so a covered menu
                // shows no selection.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        } // End of Update


        /// <summary>
        /// Draw the Menu screen
        /// </summary>
        /// <param name="gameTime">Elapsed game time</param>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Layout uses a 1024x576 area at (128,72), with offsets scaled by that area's ratio to
            // the real viewport.
            Rectangle screenRect = new Rectangle(128, 72, 1024, 576);
            float xScale = (float)screenRect.Width / (float)LADGame.Game.GraphicsDevice.Viewport.Bounds.Width;
            float yScale = (float)screenRect.Height / (float)LADGame.Game.GraphicsDevice.Viewport.Bounds.Height;

            Vector2 position = new Vector2(screenRect.Left + 295 * xScale, screenRect.Top + 155 * yScale);

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, gameTime);

                // Entries stack using each entry's own height, so entries of mixed heights are
                // supported.
                position.Y += menuEntry.GetHeight(this);
            }

            // Draw the menu title.
            Vector2 titlePosition = new Vector2(screenRect.Left + 426*xScale, screenRect.Top + 80*yScale);
            Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
            // The title fades with the transition alpha and rises by up to 100 pixels as it
            // transitions.
            Color titleColor = new Color(192, 192, 192, (int)TransitionAlpha);
            float titleScale = 1.25f;

            titlePosition.Y -= transitionOffset * 100;

            spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0,
                                   titleOrigin, titleScale, SpriteEffects.None, 0);
        } // End of Draw
    }
}
