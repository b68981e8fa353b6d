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
                // Each call builds a new texture and fills Width * Height pixels, for example 5000
                // colours for a 100x50 rectangle.
                Texture2D blank = new Texture2D(mGame.GraphicsDevice, mRectangle.Width, mRectangle.Height);
                Color[] data = new Color[mRectangle.Width * mRectangle.Height];
                for (int i = 0; i < data.Length; i++)
                    data[i] = mFillColor;

                blank.SetData(data);

                Vector2 pos = new Vector2(mRectangle.X, mRectangle.Y);
                // A white tint leaves the fill colour unchanged.
                mGame.SpriteBatch.Draw(blank, pos, Color.White);
            }

            // The fill-only constructor passes a line width of 0, so no outline is drawn for it.
            if (mBorderColor != Color.Transparent && mLineWidth >= 1)
            {
                Rectangle top = new Rectangle(mRectangle.X, mRectangle.Y, mRectangle.Width, mLineWidth);
                Rectangle left = new Rectangle(mRectangle.X, mRectangle.Y, mLineWidth, mRectangle.Height);
                // The right and bottom strips start at Right and Bottom, just outside the
                // rectangle. For X=10, Width=100 and lineWidth 2, the left strip covers x 10–11
                // and the right strip covers 110–111. The lineWidth square at the bottom-right
                // corner is left uncovered.
                Rectangle right = new Rectangle(mRectangle.Right, mRectangle.Y, mLineWidth, mRectangle.Height);
                Rectangle bot = new Rectangle(mRectangle.X, mRectangle.Bottom, mRectangle.Width, mLineWidth);

                // The caller must have called SpriteBatch.Begin already.
                mGame.SpriteBatch.Draw(mRectangleTexture, top, mBorderColor);
                mGame.SpriteBatch.Draw(mRectangleTexture, bot, mBorderColor);
                mGame.SpriteBatch.Draw(mRectangleTexture, left, mBorderColor);
                mGame.SpriteBatch.Draw(mRectangleTexture, right, mBorderColor);
            }
        }

    }
}
