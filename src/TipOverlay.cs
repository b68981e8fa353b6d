/*
 * Draws a tip panel: a background image with a title and a word-wrapped body text on top, shown
 * only while its visible flag is set. It starts hidden. Callers may swap the title, text and fonts
 * through the setters, toggle visibility, and call Draw each frame. Draw re-wraps the body on
 * every call, so a text or font change shows up on the next frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    /* Drawable object used to inform the player of new tips. */
    public class TipOverlay : Drawable
    {
        private LADGame mGame; /* Reference to our current game. */
        private SpriteSheet mTipOverlaySpriteSheet; /* Sprite sheet which stores our overlay image. */
        private Sprite mTipOverlaySprite; /* Reference to our sprite. */

        private bool mVisible; /* Are we presently visible? */
        private Vector2 mPosition; /* Non-adjustable position of the overlay. */

        private Rectangle mTipTextRect;
        private string mTipText;
        private string mTipTitle;

        private SpriteFont mTipTitleFont;
        private SpriteFont mTipTextFont;

        public TipOverlay(LADGame game, string tipTitle, string tipText, Vector2 position)
        {
            mGame = game;
            mTipTitle = tipTitle;
            mTipText = tipText;
            mPosition = position;
            mVisible = false;

            mTipOverlaySpriteSheet = mGame.Content.Load<SpriteSheet>(@"Sprites\UI\TipOverlay\tip_overlay");
            mTipOverlaySprite = new Sprite(mTipOverlaySpriteSheet.Texture, mGame.SpriteBatch);

            // The text rect sits 25 px right of and 76 px below the overlay position. Only its
            // width of 682 is used, as the wrap limit in wrapText.
            mTipTextRect = new Rectangle((int)mPosition.X + 25, (int)mPosition.Y + 76, 682, 234);
            mTipTextFont = mGame.ArialFont;
            mTipTitleFont = mGame.ArialFont;
        }

        public void SetTipText(string tipText)
        {
            this.mTipText = tipText;
        }

        public void SetTipTextFont(SpriteFont font)
        {
            this.mTipTextFont = font;
        }

        public void SetTipTitle(string tipTitle)
        {
            this.mTipTitle = tipTitle;
        }

        public void SetTipTitleFont(SpriteFont font)
        {
            this.mTipTitleFont = font;
        }

        public void SetVisible(bool visible)
        {
            this.mVisible = visible;
        }

        public bool IsVisible()
        {
            return this.mVisible;
        }

        /// <summary>
        /// This is a greedy wrap: each word is measured together with the current line, and if that
        /// exceeds textRect.Width the line is flushed with a newline before the word starts the
        /// next one. For example, if "aa bb " fits but "aa bb cc" does not, the result is "aa bb
        /// \ncc ". Every word keeps a trailing space, and a word wider than the rect stays whole on
        /// its own line. A null text throws on Split.
        /// </summary>
        private string wrapText(string text, Rectangle textRect, SpriteFont textFont)
        {
            string tempStr = "";
            string returnString = "";

            /* Parses each word and inserts a newline only when the word will exceed the text rect horizontal bounds */
            foreach (string word in text.Split(' '))
            {
                if (textFont.MeasureString(tempStr + word).X > textRect.Width)
                {
                    returnString += tempStr + '\n';
                    tempStr = "";
                }
                tempStr += word + ' ';
            }

            return returnString + tempStr;
        }

        public void Draw()
        {
            if (this.mVisible)
            {
                Rectangle TitleSafeArea = mGame.TitleSafeArea;
                // The panel is the 980x450 region at the texture's top-left corner.
                this.mTipOverlaySprite.SourceRect = new Rectangle(0, 0, 980, 450);

                /* Draw the overlay background */
                mTipOverlaySprite.Draw(mPosition, SpriteEffects.None, 0.75f);

                /* Draw the tip and title */
                string textToWrap = wrapText(mTipText, mTipTextRect, mTipTextFont);
                if (textToWrap.Length > 0)
                {
                    // The title and body are drawn at x offset 20 rather than the text rect's 25,
                    // and the body starts 30 px below the title. Both DrawString calls need
                    // mGame.SpriteBatch to be between its Begin and End calls.
                    mGame.SpriteBatch.DrawString(mTipTitleFont, mTipTitle, new Vector2(mPosition.X + 20, mPosition.Y + 76), Color.Blue);
                    mGame.SpriteBatch.DrawString(mTipTextFont, textToWrap, new Vector2(mPosition.X + 20, mPosition.Y + 106), Color.Blue);
                }
            }
        }
    }
}
