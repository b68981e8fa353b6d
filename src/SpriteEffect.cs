/*
 * Holds one sprite with a position and an alpha that can fade in or out over a set duration. Start
 * arms it, Update advances the fade from the time of its first running call and stops it once the
 * duration has passed, and Draw paints the sprite with the current alpha whenever it is visible,
 * whether running or not. SetEffect and SetDuration go through Reset, which stops the effect and
 * rewinds its clock and alpha, so Start must be called again afterwards.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client {
	// Class that represents static special effects such as hallucination text, screen transition, screen brightness, fade in/out effect etc
	public class SpriteEffect  : Drawable {
        #region Enums
        public enum SpriteEffectType { None, FadeIn, FadeOut };
        public enum EffectZOrder { AlwaysTop, SortPosition }
        #endregion

        #region Properties
        protected LADGame mGame;
        protected World mWorld;
        protected Sprite mSprite;

        protected bool mIsRunning;
        protected bool mIsVisible;

        protected Vector2 mPosition;
        protected float mDuration;
        protected double mStartTime;
        protected float mAlpha;
        protected EffectZOrder mEffectZOrder;

        protected SpriteEffectType mEffectType;

        protected Dictionary<string, string> mEffectProperties;

        public Vector2 Position {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public EffectZOrder EffectZOrdering {
            get { return mEffectZOrder; }
            set { mEffectZOrder = value; }
        }

        public float Duration {
            get { return mDuration; }
            set { mDuration = value; }
        } 
        #endregion
        #region Constructor(s)
        /// <summary>
        /// Uses a 5-second duration; the other constructor loads its texture by content name.
        /// </summary>
        public SpriteEffect(LADGame game, World world, Sprite sprite, Vector2 position, SpriteEffectType effectType) {
            init(game, world, sprite, position, effectType, 5f);
        }

        public SpriteEffect(LADGame game, World world, string spriteName, Vector2 position, SpriteEffectType effectType, float duration) {
            Sprite s = new Sprite(game.Content.Load<Texture2D>(spriteName), game.SpriteBatch);
            init(game, world, s, position, effectType, duration);
        } 
        #endregion
        #region Method(s)
        //getters and setters
        public Sprite GetSprite() {
            return mSprite;
        }

        //execution/control methods
        public void Start() {
            mIsRunning = true;
        }

        /// <summary>
        /// Fade-in rewinds to transparent and all other types to opaque. Setting mStartTime to 0
        /// makes the next running Update restart the clock.
        /// </summary>
        public void Reset() {
            Stop();
            mStartTime = 0d;
            if (mEffectType == SpriteEffectType.FadeIn) {
                mAlpha = 0f;
            } else {
                mAlpha = 1f;
            }
        }

        public void Stop() {
            mIsRunning = false;
        }

        public bool IsVisible() {
            return mIsVisible;
        }

        public void SetVisible(bool visible) {
            mIsVisible = visible;
        }

        public void SetEffect(SpriteEffectType effectType) {
            mEffectType = effectType;
            Reset();
        } 
        public void SetDuration(float duration) {
            mDuration = duration;
            Reset();
        } 

        private void init(LADGame game, World world, Sprite sprite, Vector2 position, SpriteEffectType effectType, float duration) {
            mPosition = position;

            mGame = game;
            mWorld = world;
            mSprite = sprite;

            mEffectType = effectType;
            if (effectType == SpriteEffectType.FadeIn) {
                mAlpha = 0f;
            } else {
                mAlpha = 1f;
            }

            mIsVisible = true;
            mIsRunning = false;

            mDuration = duration;

            mEffectZOrder = EffectZOrder.AlwaysTop;

            mEffectProperties = new Dictionary<string, string>();
        }
        /// <summary>
        /// Does nothing until Start has been called. With type None, alpha is left as it is and
        /// only the duration stop applies.
        /// </summary>
        public void Update(GameTime curTime) {
            if (!mIsRunning) {
                return;
            }

            if (mStartTime == 0d) {
                mStartTime = curTime.TotalGameTime.TotalSeconds;
            }

            if (mEffectType == SpriteEffectType.FadeIn) {
                // Alpha is the fraction of the duration elapsed, clamped to 0..1. With a 2 s
                // duration, 0.5 s in gives 0.25 for fade-in and 0.75 for fade-out.
                mAlpha = MathHelper.Clamp((float)((curTime.TotalGameTime.TotalSeconds - mStartTime) / mDuration), 0f, 1f);
            }
            else if (mEffectType == SpriteEffectType.FadeOut) {
                mAlpha = 1f - MathHelper.Clamp((float)((curTime.TotalGameTime.TotalSeconds - mStartTime) / mDuration), 0f, 1f);
            }
            // The call that stops the effect has already set the final alpha, so a finished
            // fade-in stays at 1 and a finished fade-out at 0.
            if (mDuration > 0f) {
                if (curTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration) {
                    mIsRunning = false;
                }
            }
        }

        public void Draw() {
            Draw(mPosition);
        }

        public void Draw(Vector2 drawPos) {
            if (mIsVisible) {
                // Drawn at scale 1 with no flipping, whatever the running state.
                mSprite.Draw(drawPos, SpriteEffects.None, 1.0f, mAlpha);                
            }
        } 
        #endregion
    }
}
