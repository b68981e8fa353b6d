/*
 * A vertically scrolling pause menu titled "Paused" that dims the scene behind it, and whose quit
 * handler asks for confirmation in a message box wired to ConfirmQuitMessageBoxAccepted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    class PauseMenuScreen : MenuScreen
    {
        public PauseMenuScreen()
            : base("Paused", MenuScrollDirection.MenuScrollVertical)
        {
        }

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Are you sure you want to quit this game?");
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
        }
        public override void Draw(GameTime gameTime)
        {
            // Dimming by two-thirds of the transition alpha happens before base.Draw, so the menu
            // is drawn over the darkened scene; fully on, the back buffer is about 67 percent
            // black.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }
}
