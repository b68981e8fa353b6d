/*
 * A level layer entity that damages whatever stands on a fixed floor rectangle and draws an
 * electric floor animation with a sizzle effect at its centre. The constructor builds the floor
 * animation, the hit box and the sizzle list. Update checks the box when the interval has elapsed
 * since mLastUpdate, then hits every unit found in the box, and the player, with a 10-damage melee
 * effect. Once the world reports a safe point crystal, the hazard hides itself, and both Update
 * and Draw then return straight away.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class ElectricFloorHazard : LevelLayerEntity
    {

        private Rectangle mBoundingBox;

        // Contains Electricity effects that will be put around us
        List<AnimatedEffect> mElectricityEffects;

        public ElectricFloorHazard(LevelConfig.LevelLayerEntityConfig config, LADGame game, World world)
            : base(config, game, world)
        {
            // Electric floor graphics
            SpriteSheet electroFloorSpriteSheet = LADGame.Game.Content.Load<SpriteSheet>(@"Sprites\World\Robot Factory\Hazards\electro_floor");
            Animation electroFloor = new Animation("ElectroFloor", electroFloorSpriteSheet, LADGame.Game.SpriteBatch, 0, 0, 1f, 0.75f, true);
            
            AnimatedEffect animEffect = new AnimatedEffect(LADGame.Game, mWorld, electroFloor,
                config.Position, new Vector2(1, 0), AnimatedEffect.AnimatedEffectType.AnimatedSprite, 0);
            // The floor animation is stored under the entity's own id in the inherited effect
            // table and becomes the current effect.
            mAnimatedEffects.Add(config.Id, animEffect);
            mCurAnimatedEffect = animEffect;
            mUpdateInterval = ELECTRIC_FLOOR_UPDATE_INTERVAL;

            // The hit box is anchored at its top-left corner and has a fixed size; a position of
            // (400, 300) covers X 400 to 516 and Y 300 to 425.
            mBoundingBox = new Rectangle((int)config.Position.X, (int)config.Position.Y, 116,125);

            SpriteSheet electroEffectSheet = LADGame.Game.Content.Load<SpriteSheet>(@"Sprites\Effects\Electricity\bolt_sizzle");
            Animation electroEffect = new Animation("Sizzle", electroEffectSheet, LADGame.Game.SpriteBatch, 0, 9, 10f, 0.25f, true);
            electroEffect.FrameOrigin = new Vector2(0.5f, 0.5f);
            mElectricityEffects = new List<AnimatedEffect>();
            // The single sizzle is centred on the box; for the box above, Center is (458, 362),
            // since the half-height 125/2 is rounded down to 62.
            mElectricityEffects.Add(new AnimatedEffect(mGame, mWorld, electroEffect, 
                new Vector2(mBoundingBox.Center.X,mBoundingBox.Center.Y), new Vector2(1,0), 
                AnimatedEffect.AnimatedEffectType.AnimatedSprite, 0));
        }

        public override void Update(GameTime gameTime)
        {
            if (!mVisible)
                return;

            // Once the safe point crystal is active, we should stop updating
            // and hide from view, since the player doesn't have to deal with this hazard to win
            if (mWorld.HasSafePointCrystal())
            {
                mVisible = false;
                return;
            }

            // The static interval is read directly, so changing it takes effect here at once.
            if (gameTime.TotalGameTime.TotalSeconds - mLastUpdate >= ELECTRIC_FLOOR_UPDATE_INTERVAL)
            {
                // Check if any entities are within our bounds

                Player p = mWorld.GetPlayer();
                Vector2 playerPos = p.Position;
                // The player box is 30x30, with the player position at its bottom centre. A player
                // at (500, 310) covers X 485 to 515 and Y 280 to 310, which overlaps the box
                // above.
                Rectangle playerBounds = new Rectangle((int)(playerPos.X-15), (int)(playerPos.Y-30), 30,30);

                List<GameUnit> units = mWorld.FindUnitsWithinRect(mBoundingBox, false);
                bool zappedPlayer = mBoundingBox.Intersects(playerBounds);
                if (units.Count > 0 || zappedPlayer)
                {
                    // ZAP Each unit with electric floor effect
                    int electricDamage = 10;

                    Effect.EffectConfig eftConfig = new Effect.EffectConfig();
                    eftConfig.Id = "MeleeAttackEffect";
                    eftConfig.Properties.Add("Damage", "" + electricDamage);
                    eftConfig.Properties.Add("HitSound", "electric_zap1");
                    eftConfig.Properties.Add("NumHitSounds", "1");
                    
                    // The damage and sound settings go in as strings in the config properties, and
                    // the effect type is chosen by its id.
                    Effect electricFloorEffect = Effect.CreateEffect(eftConfig, mWorld);
                    List<GameObject> targets = new List<GameObject>();
                    foreach (GameUnit unit in units)
                    {
                        targets.Add(unit);
                    }

                    if (zappedPlayer)
                        targets.Add(p);

                    electricFloorEffect.SetTargets(targets);
                    electricFloorEffect.ApplyEffect();
                }
            }

            // Update electricity graphics
            for (int i = 0; i < mElectricityEffects.Count; i++)
            {
                mElectricityEffects[i].Run(gameTime);
            }

            // The early returns above also skip base.Update while the hazard is hidden.
            base.Update(gameTime);
        }

        public override void Draw()
        {
            if (!mVisible)
                return;

            base.Draw();

            for (int i = 0; i < mElectricityEffects.Count; i++)
            {
                mElectricityEffects[i].Draw();

            }
        }

        /// <summary>
        /// This field is public, static and writable, so one change affects every hazard. The
        /// constructor copies it into mUpdateInterval only once.
        /// </summary>
        public static float ELECTRIC_FLOOR_UPDATE_INTERVAL = 1.5f;
    }
}
