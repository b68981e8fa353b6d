/*
 * Base class for entities placed on a level layer. The factory picks a subclass from the config's
 * class name. The constructor reads the id, position, Visible and Running flags, and the named
 * animations from the config. Update advances only the current animated effect and Draw draws only
 * that effect. An entity stays idle until Running is true in the config or Start is called.
 * Drawing also needs Visible and a current effect, which this base class never selects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System.Collections.Generic;
using System.Globalization;

namespace Life_After_Death_Windows_Client
{
    public class LevelLayerEntity
    {

        protected string mId;
        protected Vector2 mPosition;
        protected Vector2 mVelocity;
        protected LADGame mGame;
        protected World mWorld;

        protected Vector2 mInitialPosition;
        protected Vector2 mInitialVelocity;
        protected Dictionary<string, string> mProperties;

        protected bool mVisible;
        protected bool mRunning;
        protected double mStartTime;
        protected double mLastUpdate;
        protected float mUpdateInterval;

        protected Dictionary<string, AnimatedEffect> mAnimatedEffects;
        protected AnimatedEffect mCurAnimatedEffect;

        /// <summary>
        /// Create a LevelLayerEntity from file data
        /// </summary>        
        public static LevelLayerEntity CreateLevelLayerEntity(LevelConfig.LevelLayerEntityConfig entityConfig, LADGame game, World world)
        {
            // Matching is exact and case-sensitive, and any other name falls through to a plain
            // entity. A null EntityClass throws here.
            if (entityConfig.EntityClass.Equals("ElectricFloorHazard"))
            {
                return new ElectricFloorHazard(entityConfig, game, world);
            }
            else if (entityConfig.EntityClass.Equals("BreakablePipeHazard"))
            {
                return new BreakablePipeHazard(entityConfig, game, world);
            }
            else
            {
                return new LevelLayerEntity(entityConfig, game, world);
            }
        }

        public LevelLayerEntity(LevelConfig.LevelLayerEntityConfig configXML, LADGame game, World world)
        {
            mId = configXML.Id;
            mGame = game;
            mWorld = world;
            mProperties = configXML.Properties;
            // A missing key defaults to false, but a present value other than true or false (in
            // any letter case) makes bool.Parse throw.
            mVisible = mProperties.ContainsKey("Visible") ? bool.Parse(mProperties["Visible"]) : false;
            mRunning = mProperties.ContainsKey("Running") ? bool.Parse(mProperties["Running"]) : false;
            mPosition = configXML.Position;

            mAnimatedEffects = new Dictionary<string, AnimatedEffect>();

            
            mUpdateInterval = 0;

            // Load in the AnimatedEffects
            foreach (KeyValuePair<string, Dictionary<string, string>> pair in configXML.Animations)
            {
                // Each animation entry must hold sprite, originX, originY, startFrame, endFrame,
                // fps, scale, repeat and holdLastFrame, or the lookup throws KeyNotFoundException.
                SpriteSheet spriteSheet = LADGame.Game.Content.Load<SpriteSheet>(pair.Value["sprite"]);
                Vector2 origin;
                // Floats parse with the invariant culture, so "0.5" reads the same on any locale.
                origin.X = float.Parse(pair.Value["originX"], CultureInfo.InvariantCulture);
                origin.Y = float.Parse(pair.Value["originY"], CultureInfo.InvariantCulture);
                Animation animation = new Animation(
                    pair.Key,
                    spriteSheet,
                    LADGame.Game.SpriteBatch,
                    int.Parse(pair.Value["startFrame"]),
                    int.Parse(pair.Value["endFrame"]),
                    float.Parse(pair.Value["fps"], CultureInfo.InvariantCulture),
                    float.Parse(pair.Value["scale"], CultureInfo.InvariantCulture),
                    bool.Parse(pair.Value["repeat"]),
                    bool.Parse(pair.Value["holdLastFrame"]),
                    origin
                );

                // Every effect starts at the configured position. Draw moves the current one to
                // mPosition each frame.
                AnimatedEffect animatedEffect = new AnimatedEffect(
                    mGame,
                    mWorld,
                    animation,
                    mPosition
                );

                // Keys come from the Animations dictionary, so they are unique here. Loading an
                // animation does not make it current.
                mAnimatedEffects.Add(pair.Key, animatedEffect);

             
            }

        } // end LevelLayerEntity

        public void Start()
        {
            // Zero marks the start time as not yet recorded, so the first running Update stores
            // the real game time.
            mStartTime = 0;
            mRunning = true;

            mLastUpdate = 0;
            mVisible = true;

        }

        /// <summary>
        /// Procedure to run updates for the entity.
        /// 
        /// This will only run if the entity has been started
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (mRunning)
            {
                if (mStartTime == 0)
                {
                    mStartTime = gameTime.TotalGameTime.TotalSeconds;
                }

                if (mVisible && mCurAnimatedEffect != null)
                {
                    mCurAnimatedEffect.Run(gameTime);
                }

                // With the base interval of 0, this check always passes and mLastUpdate simply
                // follows the latest frame. With an interval of 1.5 and a last update at 10.0, a
                // frame at 11.2 sees 1.2 and keeps 10.0, and the value is next replaced at 11.5 or
                // later.
                double timeSinceLastUpdate = gameTime.TotalGameTime.TotalSeconds - mLastUpdate;

                if (timeSinceLastUpdate >= mUpdateInterval)
                {
                    mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
                }
            }
        }

        public virtual void Draw()
        {
            if (mVisible && mCurAnimatedEffect != null)
            {
                // Copying the position on every draw means a change to mPosition shows up without
                // touching the effect itself.
                mCurAnimatedEffect.Position = mPosition;
                mCurAnimatedEffect.Draw();
            }
        }
    } // End LevelLayerEntity
}
