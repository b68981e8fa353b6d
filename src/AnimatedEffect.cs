/*
 * Plays a one-off visual effect in the world from an Animation; Run advances it and Draw paints
 * it. The effect type decides how it behaves: it can play the animation and end when the animation
 * stops, fade alpha in or out after the animation stops and an optional delay, or grow the
 * sprite's visible height over the duration. Run records its start time on its first call, and all
 * timing is measured from that point. Die moves the unit state to DEAD, after which Run returns at
 * once and Draw skips the effect.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client {
	// Class that represents animated effects such as gunshot flashes, muzzle fire, bullet holes etc		
	public class AnimatedEffect : GameObject {
        #region Enums
        public enum AnimatedEffectType { AnimatedSprite, AnimatedSpriteFadeOut, FadeOut, SpriteReveal, AnimatedSpriteFadeIn };
        public enum EffectZOrder { AlwaysTop, SortPosition }
        #endregion
        #region Properties
        protected Animation mAnimation;
        /// <summary>
        /// Length of the fade itself, set once in init as mDuration minus mFadeOutDelay. With the 5
        /// s duration and 1.5 s delay that Enemy.Die passes, the fade spans 3.5 s.
        /// </summary>
        protected float mEffectDuration;
        protected float mDuration;
        /// <summary>
        /// Game time in seconds of the first Run; 0 means the effect has not started yet.
        /// </summary>
        protected double mStartTime;
        protected float mAlpha;
        protected float mFadeOutDelay;
        /// <summary>
        /// Source rectangle captured at construction. SpriteReveal scales this full height, not the
        /// cropped rectangle it writes back each frame.
        /// </summary>
        protected Rectangle mInitialSourceRect;
        protected EffectZOrder mEffectZOrder;
        protected AnimatedEffectType mEffectType;
        protected Dictionary<string, string> mEffectProperties;
        public EffectZOrder EffectZOrdering {
            get { return mEffectZOrder; }
            set { mEffectZOrder = value; }
        }
        /// <summary>
        /// Changing this after construction moves the end time in Run but leaves mEffectDuration as
        /// init computed it.
        /// </summary>
        public float Duration {
            get { return mDuration; }
            set { mDuration = value; }
        }
        #endregion
        #region Constructor(s)
        /// <summary>
        /// The shorter constructors fill in a direction of (1, 0), the AnimatedSprite type, a
        /// 5-second duration and no fade delay.
        /// </summary>
        public AnimatedEffect(LADGame game, World world, Animation animation, Vector2 position) : base(game, world) {
            init(game, world, animation, position, new Vector2(1, 0), AnimatedEffectType.AnimatedSprite, 5f, 0f);
        }

        public AnimatedEffect(LADGame game, World world, Animation animation, Vector2 position, Vector2 direction) : base(game, world) {
            init(game, world, animation, position, direction, AnimatedEffectType.AnimatedSprite, 5f, 0f);
        }

        public AnimatedEffect(LADGame game, World world, Animation animation, Vector2 position, Vector2 direction, AnimatedEffectType effectType, float duration) : base(game, world) {
            init(game, world, animation, position, direction, effectType, duration, 0f);
        }

        public AnimatedEffect(LADGame game, World world, Animation animation, Vector2 position, Vector2 direction, AnimatedEffectType effectType) : base(game, world) {
            init(game, world, animation, position, direction, effectType, 5f, 0f);
        }

        public AnimatedEffect(LADGame game, World world, Animation animation, Vector2 position, Vector2 direction, AnimatedEffectType effectType, float duration, float fadeOutDelay) : base(game, world) {
            init(game, world, animation, position, direction, effectType, duration, fadeOutDelay);
        }

        private void init(LADGame game, World world, Animation animation, Vector2 position, Vector2 direction, AnimatedEffectType effectType, float duration, float fadeOutDelay) {
            mPosition = position;
            mDirection = direction;

            mGame = game;
            mWorld = world;
            mAnimation = animation;
            mCurAnimation = animation;
            mState.changeState((int)GAME_UNIT_STATE.ALIVE);

            mEffectType = effectType;
            // Fade-in starts fully transparent; every other type starts opaque.
            mAlpha = mEffectType == AnimatedEffectType.AnimatedSpriteFadeIn ? 0f : 1f;
            mDuration = duration;
            mFadeOutDelay = fadeOutDelay;
            mEffectDuration = mDuration - mFadeOutDelay;

            mEffectZOrder = EffectZOrder.AlwaysTop;

            mEffectProperties = new Dictionary<string, string>();

            // Only the plain AnimatedSprite type starts its animation here; every other type
            // leaves the animation in whatever state it was passed.
            if (mEffectType == AnimatedEffectType.AnimatedSprite) {
                mAnimation.Start();
            }
            mInitialSourceRect = mAnimation.SourceRect;
        } 
        #endregion
        #region Method(s)

        public Animation GetAnimation() {
            return mAnimation;
        }

        public override void Die() {
            mState.forceStateChange((int)GAME_UNIT_STATE.DEAD);
        }

        /// <summary>
        /// Treats every state numbered above DEAD as alive, so one Die call is enough to stop both
        /// Run and Draw.
        /// </summary>
        public bool IsAlive() {
            return mState.State > (int)GAME_UNIT_STATE.DEAD;
        }

        public override void Run(GameTime curTime) {
            if (!IsAlive()) {
                return;
            }

            // The clock starts on the first Run rather than at construction, so an effect created
            // before it is first run loses no time.
            if (mStartTime == 0d) {
                mStartTime = curTime.TotalGameTime.TotalSeconds;
            }
            // A positive duration is a hard limit for every type. At 0 or less, the end depends on
            // the animation or the fade.
            if (mDuration > 0f) {
                if (curTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration) {
                    Die();
                }
            }
            if (mEffectType == AnimatedEffectType.AnimatedSprite || mEffectType == AnimatedEffectType.AnimatedSpriteFadeOut || mEffectType == AnimatedEffectType.AnimatedSpriteFadeIn || mEffectType == AnimatedEffectType.FadeOut) {
                mAnimation.Update(curTime);
                if (!mAnimation.IsRunning()) {
                    // Once the animation stops (the plain fade-out type does not start it), the
                    // fading types hold until the delay has passed, then move alpha linearly over
                    // mEffectDuration. Alpha is clamped at 0 for fade-out, which then ends the
                    // effect, and 1 for fade-in.
                    if (mEffectType == AnimatedEffectType.AnimatedSpriteFadeOut || mEffectType == AnimatedEffectType.AnimatedSpriteFadeIn || mEffectType == AnimatedEffectType.FadeOut) {
                        if ((mFadeOutDelay == 0f) || (curTime.TotalGameTime.TotalSeconds - mStartTime >= mFadeOutDelay)) {
                            if (mEffectType == AnimatedEffectType.AnimatedSpriteFadeIn) {
                                // Example: with a 0.5 s delay and an mEffectDuration of 2 s, 1.5 s
                                // after the start gives (1.5 - 0.5) / 2 = 0.5 alpha.
                                mAlpha = (float)((curTime.TotalGameTime.TotalSeconds - (mStartTime + mFadeOutDelay)) / mEffectDuration);
                                if (mAlpha > 1f) {
                                    mAlpha = 1f;
                                    return;
                                }
                            } else {
                                // Example with Enemy.Die's values (duration 5, delay 1.5, so 3.5 s
                                // of fade): 3.25 s after the start gives 1 - 1.75 / 3.5 = 0.5.
                                // Alpha reaches 0 at 5 s, the same moment the duration check
                                // fires.
                                mAlpha = 1f - (float)((curTime.TotalGameTime.TotalSeconds - (mStartTime + mFadeOutDelay)) / mEffectDuration);
                                if (mAlpha < 0f) {
                                    mAlpha = 0f;
                                    Die();
                                    return;
                                }
                            }
                        }
                        // Fading types return here every frame after their animation stops, so
                        // only the duration check above or a finished fade-out ends them.
                        return;
                    }
                }
                // Fading types have already returned above once their animation stops, so only
                // AnimatedSprite reaches Die here, on the frame its animation finishes.
                if (!mAnimation.IsRunning() && mEffectType != AnimatedEffectType.AnimatedSpriteFadeOut) {
                    Die();
                    return;
                }
            } else if (mEffectType == AnimatedEffectType.SpriteReveal) {
                Rectangle reveal = mAnimation.SourceRect;
                // Visible height grows in proportion to elapsed time. With an initial height of
                // 100 and a 2 s duration, 0.5 s in gives 25; on the first frame it is 0.
                reveal.Height = (int)(mInitialSourceRect.Height * (float)((curTime.TotalGameTime.TotalSeconds - mStartTime) / mDuration));
                mAnimation.SourceRect = reveal;
                mAnimation.FrameOrigin = new Vector2(0.5f, 1f);
            }
        }

        public override void Draw() {
            // Facing left mirrors the sprite horizontally.
            SpriteEffects spriteEffect = mDirection.X < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            Rectangle viewport = mWorld.Viewport;
            // Culling box: the current source rectangle's size placed at the effect's world
            // position, tested against the viewport in world coordinates.
            Rectangle boundingBox = mAnimation.SourceRect;
            boundingBox.X = (int)mPosition.X;
            boundingBox.Y = (int)mPosition.Y;
            if (IsAlive() && viewport.Intersects(boundingBox)) {
                // Subtracting the viewport's corner turns the world position into a screen
                // position.
                Vector2 offsetPosition = mPosition;
                offsetPosition.X -= viewport.X;
                offsetPosition.Y -= viewport.Y;
                mAnimation.Draw(offsetPosition, spriteEffect, mAlpha);
            }
        } 
        #endregion
    }
}
