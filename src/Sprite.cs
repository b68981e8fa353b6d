using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Stores a texture and draws it as a sprite.
    /// </summary>
    public class Sprite
    {
        //Texture that the sprite is based on
        private Texture2D mTexture;

        //Sprite batch used to draw the sprite
        private SpriteBatch mSpriteBatch;

        //Section of mTexture that defines this sprite
        private Rectangle mSourceRect;


        #region Sprite Properties

        //Width of the sprite
        private int mSpriteWidth;

        //Height of the sprite
        private int mSpriteHeight;

        //Sprite's origin for rotation transforms
        private Vector2 mOrigin;

        #endregion

        //============================================================================
        //Constructors
        //============================================================================

        /// <summary>
        /// Sprite Constructor
        /// </summary>
        /// <param name="texture">The texture that this sprite is based on</param>
        /// <param name="spriteBatch">The sprite batch used to draw the sprite</param>
        public Sprite(Texture2D texture, SpriteBatch spriteBatch)
        {
            // The source rectangle starts as the whole texture and the origin at the top-left
            // corner, so a plain Draw shows the full image unrotated.
            mSpriteBatch = spriteBatch;
            mTexture = texture;

            mSpriteWidth = mTexture.Width;
            mSpriteHeight = mTexture.Height;

            mSourceRect = new Rectangle(0, 0, mSpriteWidth, mSpriteHeight);

            mOrigin = Vector2.Zero;
        }



        //============================================================================
        //Subroutines
        //============================================================================
        public void SetSpriteBatch(SpriteBatch s)
        {
            mSpriteBatch = s;
        }

        //============================================================================
        //Accessors
        //============================================================================

        public int Width
        {
            get { return mSpriteWidth; }
        }

        public int Height
        {
            get { return mSpriteHeight; }
        }

        /// <summary>
        /// Narrowing this to a region of the texture selects a frame of a sheet; Width and Height
        /// still report the full texture size.
        /// </summary>
        public Rectangle SourceRect
        {
            get { return mSourceRect; }
            set { mSourceRect = value; }
        }

        public Vector2 Origin
        {
            get { return mOrigin; }
            set { mOrigin = value; }
        }

        /// <summary>
        /// Return the color of the pixel on the sprite at x,y
        /// </summary>
        /// <param name="x">x-coordinate of the pixel to sample</param>
        /// <param name="y">y-coordinate of the pixel to sample</param>
        public Color getPixelColor(int x, int y)
        {
            // Reads one texel back from the texture; x and y must lie inside the texture bounds or
            // the read fails.
            Rectangle pixelToGet = new Rectangle(x, y, 1, 1);
            Color[] colorToGet = new Color[1];
            mTexture.GetData<Color>(0, pixelToGet, colorToGet, 0, 1);
            return colorToGet[0];
        }



        //============================================================================
        //Drawing Methods
        //============================================================================
        public void Draw(Vector2 position)
        {
            mSpriteBatch.Draw(mTexture, position, mSourceRect, Color.White);
        }
        /// <summary>
        /// Draw the sprite into the given destination rectangle
        /// </summary>
        public void Draw(Rectangle destRect)
        {
            mSpriteBatch.Draw(mTexture, destRect, mSourceRect, Color.White);
        }

        /// <summary>
        /// Draw a sprite with spritebatch transform options
        /// </summary>
        public void Draw(Vector2 position, SpriteEffects effects, float scale)
        {
            Draw(position, effects, scale, 1.0f);
        }

        /// <summary>
        /// Draw a sprite with spritebatch transform options
        /// </summary>
        public void Draw(Vector2 position, SpriteEffects effects, float scale, float alpha)
        {
            // Multiplying white by alpha gives a premultiplied fade; 0.5 yields half-intensity
            // colour and half alpha.
            Color color = Color.White;
            color *= alpha;

            // Rotation and layer depth are fixed at 0; scale and flipping apply about mOrigin.
            mSpriteBatch.Draw(mTexture, position,  mSourceRect,
                color, 0, mOrigin, scale, effects, 0);
        }
    }
}
