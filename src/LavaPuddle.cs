/*
 * A ground hazard that damages whatever stands in it. Each Run records the puddle's start time and
 * makes it die after LAVA_PUDDLE_DURATION seconds. Every LAVA_PUDDLE_UPDATE_INTERVAL seconds it
 * applies a MeleeAttackEffect to the units inside its bounding box, and to the player if the
 * player's box overlaps it. Draw renders its looping animation in screen space while it is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class LavaPuddle : GameObject, Drawable
    {
        /// <summary>
        /// Public, static and mutable, so changing either value changes every puddle.
        /// </summary>
        public static float LAVA_PUDDLE_UPDATE_INTERVAL = 1.5f;
        public static float LAVA_PUDDLE_DURATION = 10.0f; //seconds
        private bool mVisible;
        private double mLastUpdate;
        private double mStartTime;

        public LavaPuddle(Vector2 position, LADGame game, World world) 
            : base(game, world)
        {
            this.mType = GameObject.GameObjectType.WorldObject;
            mState.changeState((int)GAME_UNIT_STATE.ALIVE, 0);
            this.mPosition = position;
            this.mLastUpdate = 0.0;
            this.mStartTime = 0.0;
            this.mVisible = true;
            // The 184x29 box is placed from the position by SetBoundingBoxFromPosition, and is
            // used both for finding units and for the player overlap test.
            mBoundingBox = new Rectangle(0, 0, 184, 29);
            SetBoundingBoxFromPosition();

            SpriteSheet ss = Life_After_Death_Windows_Client.LADGame.Game.Content.Load<SpriteSheet>("Sprites\\Enemies\\MagmaBot\\magmabot_lavaball_splatter\\magmabot_lavaball_splatter");
            Animation tempAnimation = new Animation("LavaPuddle", ss, Life_After_Death_Windows_Client.LADGame.Game.SpriteBatch, 10, 15, 6.0f, 1.0f, true);
            tempAnimation.FrameOrigin = new Vector2(0.5f, 0.8f);
            mCurAnimation = tempAnimation;
            mCurAnimation.Start();
        }

        public override void Run(GameTime curTime)
        {
            if (!mVisible || IsDead)
                return;

            // The start time is recorded on the first Run rather than at construction.
            if (mStartTime == 0.0)
                mStartTime = curTime.TotalGameTime.TotalSeconds;
            if ((curTime.TotalGameTime.TotalSeconds - mStartTime) >= LAVA_PUDDLE_DURATION)
            {
                mVisible = false;
                // There is no return after Die, so the damage check and animation update still run
                // on this last frame.
                Die();
            }

            // mLastUpdate starts at 0.0, so once game time is past 1.5 s the first Run deals
            // damage at once.
            if ((curTime.TotalGameTime.TotalSeconds - mLastUpdate) >= LAVA_PUDDLE_UPDATE_INTERVAL)
            {   
                Player player = mWorld.GetPlayer();   
                Vector2 playerPosition = player.Position;                                
                // A 30x30 box around the player: X spans 15 left to 15 right of the position, and
                // Y spans 25 above to 5 below it.
                Rectangle playerBoundingBox = new Rectangle((int)(playerPosition.X - 15), (int)(playerPosition.Y - 25), 30, 30);
                List<GameUnit> units = mWorld.FindUnitsWithinRect(mBoundingBox, false);
                bool collided = this.mBoundingBox.Intersects(playerBoundingBox);

                
                if (units.Count > 0 || collided)
                {
                    // The damage reaches the effect as the string "10" under the "Damage"
                    // property.
                    int damage = 10;
                    Effect.EffectConfig config = new Effect.EffectConfig();
                    config.Id = "MeleeAttackEffect";
                    config.Properties.Add("Damage", "" + damage);
                    Effect effect = Effect.CreateEffect(config, mWorld);
                    List<GameObject> effectTargets = new List<GameObject>();
                    
                    foreach (GameUnit unit in units)
                    {
                        effectTargets.Add(unit);
                    }
                    if (collided)
                        effectTargets.Add(player);                    
                    effect.SetTargets(effectTargets);
                    effect.ApplyEffect();
                }
                mLastUpdate = curTime.TotalGameTime.TotalSeconds;
            }

            mCurAnimation.Update(curTime);
        }

        public override void Draw()
        {
            if (!mVisible)
                return;

            SpriteEffects flip = SpriteEffects.None;
            Rectangle viewPort = mWorld.Viewport;

            // Drawn only when the position itself is inside the viewport. Screen coordinates are
            // world minus viewport origin, so position (900, 400) with a viewport at (640, 0)
            // draws at (260, 400).
            if (viewPort.Contains((int)mPosition.X, (int)mPosition.Y))
            {
                Vector2 Position = mPosition;
                Position.X = Position.X - viewPort.X;
                Position.Y = Position.Y - viewPort.Y;

                mCurAnimation.Draw(Position, flip);

            }
        }
    }   


}
