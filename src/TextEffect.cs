/*
 * Moving text that lives as a game object. Each Run moves it by its velocity scaled by game speed,
 * ages it from the first Run, fades it over the last part of its duration, and kills it when time
 * runs out or it leaves its bounds. Draw renders the string with a SpriteFont, converting
 * world-space positions to screen space with the world viewport. All constructors funnel into one
 * init that marks the object alive and, unless told otherwise, adds it to the world. Two overloads
 * default the duration to two seconds, while the addToWorld overload uses 0, which never expires.
 * Positions are in world space unless SetCoordsSpace switches them to screen space.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
    class TextEffect : GameObject, Drawable
    {
        private SpriteFont mFont;
        protected String mText;
        private Color mTextColor;

        public static Vector2 LastTextPosition = new Vector2(0, 0);

        // Duration (negative values mean there is no max duration)
        protected float mDuration;
        /// <summary>
        /// Zero until the first Run, which then records the game time, so the lifetime is measured
        /// from that first update, not from construction.
        /// </summary>
        protected double mStartTime;

        protected bool mFadeOut;
        protected float mFadeOutTime;
        protected float mFadeAlpha;

        protected CoordsSpace mCoordsSpace;

        public enum CoordsSpace
        {
            ScreenSpace,
            WorldSpace
        }

        public TextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor) 
            : base(game, world)
        {
            init(game, world, text, position, velocity, textColor, game.ArialFont, 2f, true);
        }

        public TextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, bool addToWorld)
            : base(game, world)
        {
            // A duration of 0 fails both duration > 0 checks in Run, so this effect lasts until it
            // leaves its bounds or is killed.
            init(game, world, text, position, velocity, textColor, game.ArialFont, 0, addToWorld);
        }

        public TextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, SpriteFont font)
            : base(game, world)
        {
            init(game, world, text, position, velocity, textColor, font, 2f, true);
        }

        public TextEffect(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, SpriteFont font, float duration)
            : base(game, world)
        {
            init(game, world, text, position, velocity, textColor, font, duration, true);
        }

        private void init(LADGame game, World world, String text, Vector2 position, Vector2 velocity, Color textColor, 
            SpriteFont font, float duration, bool addToWorld)
        { 
            mType = GameObject.GameObjectType.Effect;

            mFont = font;
            mPosition = position;
            mVelocity = velocity;
            mText = text;
            mTextColor = textColor;
            mDirection = new Vector2(mVelocity.X, mVelocity.Y);
            // Keeps the velocity's heading as a unit vector.
            mDirection.Normalize();

            mGame = game;
            mWorld = world;

            mState.changeState((int)GAME_UNIT_STATE.ALIVE, 0);

            mStartTime = 0;
            mDuration = duration;
            
            mFadeOut = true;
            // The fade covers the final 20 percent of the duration; a 2-second effect starts
            // fading at 1.6 seconds.
            mFadeOutTime = 0.2F * mDuration;
            mFadeAlpha = 1;

            if (addToWorld)
            {
                mWorld.AddGameObject(this);
            }

            mCoordsSpace = TextEffect.CoordsSpace.WorldSpace;
        }

        public void SetCoordsSpace(TextEffect.CoordsSpace space)
        {
            mCoordsSpace = space;
        }

        public override void Die()
        {
            mState.changeState(GO_STATE_DIE, 0);
        }

        public bool IsAlive()
        {
            // Any state value above zero counts as alive.
            return (mState.State > 0);
        }


        public override void Run(GameTime curTime)
        {
            // Velocity is applied per update and scaled by the game speed factor, not by elapsed
            // time.
            mPosition.X      = mPosition.X + mVelocity.X * mGame.mGameSpeed;
            mPosition.Y      = mPosition.Y + mVelocity.Y * mGame.mGameSpeed;

            if (mStartTime == 0)
            {
                mStartTime = curTime.TotalGameTime.TotalSeconds;
            }

            if (mDuration > 0 && curTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration)
            {
                this.Die();
            }
            else if (mDuration > 0 && curTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration - mFadeOutTime)
            {
                // Alpha falls linearly from 1 to 0 across the fade window. With duration 2 and
                // fade time 0.4, at 1.8 seconds elapsed the alpha is 1 - (1.8 - 1.6) / 0.4 = 0.5.
                mFadeAlpha = 1 - ((float)(curTime.TotalGameTime.TotalSeconds - mStartTime) - (mDuration - mFadeOutTime)) / mFadeOutTime;
            }

            switch (mCoordsSpace)
            {
                case CoordsSpace.ScreenSpace:
                    // Screen-space text dies when it leaves the graphics device viewport, while
                    // Draw tests a fixed 1280 by 720 area instead.
                    if (!mGame.GraphicsDevice.Viewport.Bounds.Contains((int)mPosition.X, (int)mPosition.Y))
                    {
                        this.Die();
                    }
                    break;
                case CoordsSpace.WorldSpace:
                    if (!mWorld.IsInWorldBounds(mPosition))
                    {
                        this.Die();
                        return;
                    }
                    break;
            }
        }

        public override void Draw()
        {
            Rectangle viewport = mWorld.Viewport;
            bool isInBounds = false;

            switch (mCoordsSpace)
            {
                case CoordsSpace.ScreenSpace:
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
                    drawPosition.X -= viewport.X;
                    drawPosition.Y -= viewport.Y;
                }
                Color drawColor = mTextColor;

                // Multiplying a Color by a float scales all four channels, so the text dims and
                // turns transparent together as mFadeAlpha falls.
                drawColor *= mFadeAlpha;

                mGame.SpriteBatch.DrawString(mFont, mText, drawPosition, drawColor);
            }
        }

    }
}
