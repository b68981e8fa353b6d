#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;
#endregion

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true)
        { }


        /// <summary>
        /// Constructor lets the caller specify whether to include the standard
        /// "A=ok, B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText)
        {
            // The usage text is added to the message itself, so the box is measured and centred
            // with it included.
            if (includeUsageText)
            {
                this.message = message + "\nA button, Space, Enter = ok" + "\nB button, Esc = cancel";
            }
            else
            {
                this.message = message;
            }

            // As a popup, the screens beneath stay drawn and are only darkened.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }


        /// <summary>
        /// Gets the shared ContentManager provided by the Game class.
        /// </summary>
        public override void LoadContent()
        {
            // The local is never used, so nothing is loaded here.
            ContentManager content = ScreenManager.Game.Content;
        }


        #endregion
        #region Handle Input

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Filled in by the input helper with the player who pressed the button, which matters
            // when ControllingPlayer is null.
            PlayerIndex playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to our Accepted and
            // Cancelled events, so they can tell which player triggered them.

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                {
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                }

                // The screen exits after accepting even with no handler attached, so a popup never
                // stays open after a choice.
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                {
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                }

                // Cancel exits the same way; if both inputs come in one frame, select wins because
                // it is checked first.
                ExitScreen();
            }
        }

        #endregion
        #region Draw


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(message);
            // Worked example: a 1280x720 viewport and a 400x60 message put the text at (440, 330).
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The background includes a border somewhat larger than the text itself.
            int verticalOffset = -16;
            // The offsets are half of the +64 and +32 added to the size, so the border is even on
            // every side: 32 pixels left and right, 16 above and below.
            int horizOffset = -32;
            // The rectangle is computed but not drawn.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X + horizOffset,
                                                          (int)textPosition.Y + verticalOffset,
                                                          (int)textSize.X + 64,
                                                          (int)textSize.Y + 32);

            // Fade the popup alpha during transitions.
            Color color = new Color(255, 255, 255, (int)TransitionAlpha);

            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition, color);
        }


        #endregion
    }
}
