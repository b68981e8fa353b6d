using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    /**
     * An effect that renders sprite text, rather than using a font as
     * normal text effects do. This text can be bigger, and potentially
     * fancier, however it supports a fixed set of words.
     */
    class StaticSpriteTextEffect : TextEffect
    {
        /// <summary>
        /// Not used by the code shown in this class.
        /// </summary>
        public static int SPRITE_FONT_CHAR_SPACING = 5;

        // Map of text key words to rectangles on the sprite sheet file
        private Dictionary<string, Rectangle> mSpriteTextRects;

        // Sprite sheet for text
        private Sprite mTextSprite;

        // Scale amount to draw the sprite, if needed
        private float mTextScale;

        // Alpha modifier to display the text with
        private float mAlpha;

        public StaticSpriteTextEffect(LADGame game, World world, string text, Vector2 position,
            Vector2 velocity, float scale, float duration)
            : base(game, world, text, position, velocity, Color.White, game.ArialFont, duration)
        {
            // The text must be one of the keys in initSpriteTextRects, or the lookup in init
            // throws KeyNotFoundException.
            init("", scale);
        }

        private void init(string icon, float textScale)
        {
            mTextSprite = new Sprite(mGame.Content.Load<Texture2D>(@"Sprites\UI\Hud\action_text"), mGame.SpriteBatch);
            mTextScale = textScale;
            mAlpha = 1f;
            initSpriteTextRects();

            // Picks the sub-image for the word; the sheet holds only the five phrases listed
            // below.
            mTextSprite.SourceRect = mSpriteTextRects[mText];
        }

        private void initSpriteTextRects()
        {
            mSpriteTextRects = new Dictionary<string, Rectangle>();

            mSpriteTextRects["Blocked"] = new Rectangle(0, 0, 212, 57);
            mSpriteTextRects["Backhand"] = new Rectangle(0, 66, 287, 49);
            mSpriteTextRects["Uppercut"] = new Rectangle(0, 128, 261, 48);
            mSpriteTextRects["Flying Knee"] = new Rectangle(0, 188, 258, 48);
            mSpriteTextRects["Immune"] = new Rectangle(0, 249, 179, 46);

        }

        public void SetScale(float scale)
        {
            mTextScale = scale;
        }

        public void SetAlpha(float alpha)
        {
            mAlpha = alpha;
        }

        public override void Draw()
        {
            Rectangle window = mWorld.Viewport;
            bool inView = false;

            // Determine if text is in view, and needs drawn
            if (mCoordsSpace == CoordsSpace.ScreenSpace)
            {
                // Screen-space text is clipped against a fixed 1280x720 area, not the real
                // viewport size.
                inView = mPosition.X >= 0 && mPosition.X <= 1280
                    && mPosition.Y >= 0 && mPosition.Y <= 720;
            }
            else
            {
                // Only the anchor point is tested, so text whose anchor is just off screen is not
                // drawn even if part of it would show.
                inView = window.Contains((int)mPosition.X, (int)mPosition.Y);
            }

            if (IsAlive())
            {
                if (inView)
                {
                    // Adjust draw position using (scrolling) viewport
                    Vector2 drawPos = mPosition;
                    if (mCoordsSpace == CoordsSpace.WorldSpace)
                    {
                        drawPos.X -= window.X;
                        drawPos.Y -= window.Y;
                    }
                    mTextSprite.Draw(drawPos, SpriteEffects.None, mTextScale, mAlpha);
                }
            }
        }

    }
}
