using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    class RectangleShape : Drawable
    {
        Rectangle mRectangle;
        Texture2D mRectangleTexture;
        LADGame mGame;

        int mLineWidth;
        Color mFillColor;       //  Color.Transparent   for no fill
        Color mBorderColor;     //  Color.Transparent   for no outline


        /// <summary>
        ///  Constructor for open rectangle shape
        /// </summary>
        public RectangleShape(Rectangle rect, Color borderColor, int lineWidth, LADGame game)
        {
            init(rect, borderColor, lineWidth, Color.Transparent, game);
        }

        /// <summary>
        ///  Constructor for filled rectangle shape
        /// </summary>
        public RectangleShape(Rectangle rect, Color fillColor, LADGame game)
        {
            init(rect, Color.Transparent, 0, fillColor, game);
        }

        private void init(Rectangle rect, Color borderColor, int lineWidth, Color fillColor, LADGame game)
        {
            mRectangle = rect;
            // The content manager caches assets by name, so every shape shares one 1x1 texture.
            mRectangleTexture = game.Content.Load<Texture2D>(@"Sprites\1x1rect");
            mFillColor = fillColor;
            mBorderColor = borderColor;
            mLineWidth = lineWidth;
            mGame = game;
        }


        /// <summary>
        ///     Draw the rectangle
        /// </summary>
        public void Draw()
        {
            if (mFillColor != Color.Transparent)
            {
                // The shared 1x1 texture is stretched over the rectangle and tinted with the fill
                // colour, as the outline strips are, so no texture is made per draw.
                mGame.SpriteBatch.Draw(mRectangleTexture, mRectangle, mFillColor);
            }

            // The fill-only constructor passes a line width of 0, so no outline is drawn for it.
            if (mBorderColor != Color.Transparent && mLineWidth >= 1)
            {
                Rectangle top = new Rectangle(mRectangle.X, mRectangle.Y, mRectangle.Width, mLineWidth);
                Rectangle left = new Rectangle(mRectangle.X, mRectangle.Y, mLineWidth, mRectangle.Height);
                // All four strips lie inside the rectangle. For X=10, Width=100 and lineWidth 2,
                // the left strip covers x 10–11 and the right strip covers 108–109.
                Rectangle right = new Rectangle(mRectangle.Right - mLineWidth, mRectangle.Y, mLineWidth, mRectangle.Height);
                Rectangle bot = new Rectangle(mRectangle.X, mRectangle.Bottom - mLineWidth, mRectangle.Width, mLineWidth);

                // The caller must have called SpriteBatch.Begin already.
                mGame.SpriteBatch.Draw(mRectangleTexture, top, mBorderColor);
                mGame.SpriteBatch.Draw(mRectangleTexture, bot, mBorderColor);
                mGame.SpriteBatch.Draw(mRectangleTexture, left, mBorderColor);
                mGame.SpriteBatch.Draw(mRectangleTexture, right, mBorderColor);
            }
        }

    }
}
