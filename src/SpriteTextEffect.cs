/*
 * Floating combat text that renders each character from a bitmap font sprite sheet instead of a
 * SpriteFont, optionally followed by an icon image. It reuses TextEffect for movement, lifetime
 * and coordinate space, and overrides only Draw. Construction loads the font sheet, builds a table
 * mapping characters to source rectangles, and loads the icon texture if one is named. Draw then
 * walks the text, looks up each glyph, advances a pen position by the scaled glyph width, and
 * places the icon after the last glyph, centred vertically on the tallest glyph drawn. Scale and
 * alpha are plain fields set through SetScale and SetAlpha.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class SpriteTextEffect : TextEffect
    {
        /// <summary>
        /// Source rectangles within the combat text font sheet, keyed by uppercase character and
        /// filled once per instance in initSpriteCharRects.
        /// </summary>
        private Dictionary<Char, Rectangle> mSpriteCharRects;
        private Sprite mSpriteFont;
        private Sprite mIconSprite;
        private float mIconScale;

        /// <summary>
        /// Gap in pixels between the end of the text and the icon; it is not applied between
        /// characters.
        /// </summary>
        public static int SPRITE_FONT_CHAR_SPACING = 5;

        private float mTextScale;
        private float mAlpha;

        /// <summary>
        /// The only overload that takes an icon. The icon name is a texture path under the icons
        /// folder, and iconScale sizes the icon independently of the text scale.
        /// </summary>
        public SpriteTextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, float duration, String icon, float iconScale)
            : base(game, world, text, position, velocity, Color.White, game.ArialFont, duration)
        {
            init(icon, iconScale);
        }

        /// <summary>
        /// Uses the base constructor that sets the duration to 0, so this effect never expires by
        /// time and only dies on leaving its bounds or through Die.
        /// </summary>
        public SpriteTextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, float duration, bool addToWorld)
            : base(game, world, text, position, velocity, Color.White, addToWorld)
        {
            // textColor ignored
            init("", 0);
        }

        public SpriteTextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, float duration)
            : base(game, world, text, position, velocity, Color.White, game.ArialFont, duration)
        {
            // textColor ignored
            init("", 0);
        }

        private void init(String icon, float iconScale)
        {
            // Runs on every construction. XNA's ContentManager returns its cached asset on repeat
            // loads of the same name, so the sheet is not read from disk each time.
            SpriteSheet spriteSheet = mGame.Content.Load<SpriteSheet>("Sprites\\UI\\Hud\\combat_text_font");
            mSpriteFont = new Sprite(spriteSheet.Texture, mGame.SpriteBatch);

            mTextScale = 1;
            mAlpha = 1;

            initSpriteCharRects();

            // Null and empty icon names both mean no icon; mIconSprite is then null, which Draw
            // checks before drawing one.
            if (icon != null && icon.Length > 0)
            {
                mIconSprite = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\" + icon), mGame.SpriteBatch);
                mIconScale = iconScale;
            }
            else
            {
                mIconSprite = null;
                mIconScale = 0;
            }
        }

        public void SetScale(float scale)
        {
            mTextScale = scale;
        }

        public void SetAlpha(float alpha)
        {
            mAlpha = alpha;
        }

        /// <summary>
        /// Covers digits, plus, minus, parentheses, percent and uppercase A to Z; any other
        /// character has no entry.
        /// </summary>
        private void initSpriteCharRects()
        {
            mSpriteCharRects = new Dictionary<Char, Rectangle>();
            mSpriteCharRects['0'] = new Rectangle(2, 0, 32, 32);
            mSpriteCharRects['1'] = new Rectangle(39, 0, 22, 32);
            mSpriteCharRects['2'] = new Rectangle(68, 0, 28, 32);
            mSpriteCharRects['3'] = new Rectangle(103, 0, 30, 32);
            mSpriteCharRects['4'] = new Rectangle(136, 0, 32, 32);
            mSpriteCharRects['5'] = new Rectangle(173, 0, 32, 32);
            mSpriteCharRects['6'] = new Rectangle(207, 0, 32, 32);
            mSpriteCharRects['7'] = new Rectangle(243, 0, 27, 32);
            mSpriteCharRects['8'] = new Rectangle(275, 0, 32, 32);
            mSpriteCharRects['9'] = new Rectangle(310, 0, 28, 32);
            mSpriteCharRects['+'] = new Rectangle(343, 0, 29, 32);
            mSpriteCharRects['-'] = new Rectangle(375, 0, 21, 32);
            mSpriteCharRects['('] = new Rectangle(406, 0, 21, 35);
            mSpriteCharRects[')'] = new Rectangle(430, 0, 21, 35);
            mSpriteCharRects['%'] = new Rectangle(451, 0, 29, 32);

            mSpriteCharRects['A'] = new Rectangle(0, 83, 51, 32);
            mSpriteCharRects['B'] = new Rectangle(52, 83, 35, 32);
            mSpriteCharRects['C'] = new Rectangle(88, 83, 33, 32);
            mSpriteCharRects['D'] = new Rectangle(123, 82, 38, 32);
            mSpriteCharRects['E'] = new Rectangle(165, 81, 34, 32);
            mSpriteCharRects['F'] = new Rectangle(201, 81, 41, 32);
            mSpriteCharRects['G'] = new Rectangle(242, 82, 33, 35);
            mSpriteCharRects['H'] = new Rectangle(278, 80, 51, 36);
            mSpriteCharRects['I'] = new Rectangle(329, 91, 32, 33);
            mSpriteCharRects['J'] = new Rectangle(362, 81, 34, 36);
            mSpriteCharRects['K'] = new Rectangle(396, 81, 41, 32);
            mSpriteCharRects['L'] = new Rectangle(438, 81, 42, 32);
            mSpriteCharRects['M'] = new Rectangle(482, 81, 45, 32);
            mSpriteCharRects['N'] = new Rectangle(531, 81, 44, 32);
            mSpriteCharRects['O'] = new Rectangle(575, 81, 34, 32);
            mSpriteCharRects['P'] = new Rectangle(615, 81, 36, 32);
            mSpriteCharRects['Q'] = new Rectangle(653, 81, 35, 32);
            mSpriteCharRects['R'] = new Rectangle(690, 80, 36, 32);
            mSpriteCharRects['S'] = new Rectangle(730, 82, 44, 32);
            mSpriteCharRects['T'] = new Rectangle(774, 82, 38, 32);
            mSpriteCharRects['U'] = new Rectangle(811, 81, 33, 32);
            mSpriteCharRects['V'] = new Rectangle(846, 82, 34, 32);
            mSpriteCharRects['W'] = new Rectangle(881, 82, 44, 32);
            mSpriteCharRects['X'] = new Rectangle(925, 82, 40, 32);
            mSpriteCharRects['Y'] = new Rectangle(967, 82, 37, 32);
            mSpriteCharRects['Z'] = new Rectangle(1005, 82, 39, 35);
        }

        private Rectangle getCharRect(char c)
        {
            if (c >= 'a' && c <= 'z')
            {
                // Lowercase letters are folded to uppercase by offset, so both cases share the
                // same glyphs; for example, 'c' becomes 'A' + 2 = 'C'.
                c = (char)('A' + (c - 'a'));
            }
            if (mSpriteCharRects.ContainsKey(c))
            {
                return mSpriteCharRects[c];
            }
            else
            {
                // Characters with no glyph get an empty rectangle, and its zero width leaves the
                // pen position unchanged in Draw.
                return Rectangle.Empty;
            }
        }

        public override void Draw()
        {
            Rectangle viewport = mWorld.Viewport;
            bool isInBounds = false;

            switch (mCoordsSpace)
            {
                case CoordsSpace.ScreenSpace:
                    // Screen-space text is tested against a fixed 1280 by 720 area, not the actual
                    // graphics viewport.
                    isInBounds = mPosition.X >= 0 && mPosition.X <= 1280 && mPosition.Y >= 0 && mPosition.Y <= 720;
                    break;
                case CoordsSpace.WorldSpace:
                    isInBounds = viewport.Contains((int)mPosition.X, (int)mPosition.Y);
                    break;
            }

            if (this.IsAlive() && isInBounds)
            {
                Vector2 drawPosition = mPosition;

                if (mCoordsSpace == TextEffect.CoordsSpace.WorldSpace)
                {
                    // World-space positions are shifted by the viewport's origin to turn them into
                    // screen positions.
                    drawPosition.X -= viewport.X;
                    drawPosition.Y -= viewport.Y;
                }

                int maxHeight = 0;

                for (int i = 0; i < mText.Length; i++)
                {
                    char c = mText[i];
                    Rectangle charRect = getCharRect(c);

                    mSpriteFont.SourceRect = charRect;
                    // Uses the mAlpha field from SetAlpha, not the base class's fade alpha, so
                    // this effect does not fade on its own as it nears the end of its duration.
                    mSpriteFont.Draw(drawPosition, SpriteEffects.None, mTextScale, mAlpha);

                    // The pen moves by the glyph's scaled width with no extra spacing. For "12" at
                    // scale 1, '2' starts 22 pixels right of '1', and the pen ends 50 pixels past
                    // the start.
                    drawPosition.X += charRect.Width * mTextScale;
                    if (charRect.Height > maxHeight)
                    {
                        maxHeight = charRect.Height;
                    }
                }

                if (mIconSprite != null)
                {
                    // The icon starts SPRITE_FONT_CHAR_SPACING past the pen and is centred on the
                    // tallest glyph. With maxHeight 32, text scale 1 and a 20-pixel icon at scale
                    // 1, its Y is drawPosition.Y + 16 - 10.
                    Vector2 iconPosition = new Vector2(drawPosition.X + SPRITE_FONT_CHAR_SPACING, drawPosition.Y + maxHeight*mTextScale/2 - mIconSprite.Height*mIconScale/2);
                    mIconSprite.Draw(iconPosition, SpriteEffects.None, mIconScale, mAlpha);
                }
            }
        }
    }
}
