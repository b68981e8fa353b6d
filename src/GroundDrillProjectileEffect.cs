/*
 * Lays a row of stationary drill projectiles in front of its source, one every 0.2 seconds, with
 * the row length set by the ability charge. ApplyEffect computes the total, records the source's
 * facing, projectile spawn point and position, and registers the effect globally so it keeps
 * updating. Each Update interval then adds one projectile 52 pixels further along the row, and the
 * effect kills itself once the count reaches the total.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using System.Globalization;

namespace Life_After_Death_Windows_Client
{
    class GroundDrillProjectileEffect : Effect
    {
        /// <summary>
        /// Row length runs from 6 projectiles at charge 0 to 12 at charge 100.
        /// </summary>
        public static int GROUND_DRILL_MIN_PROJECTILES = 6;
        public static int GROUND_DRILL_MAX_PROJECTILES = 12;
        public static float GROUND_DRILL_PROJECTILE_SPAWN_INTERVAL = 0.2f;

        int mGroundDrillProjectileTotalCount;
        int mGroundDrillProjectileSpawnCount;
        Vector2 mInitialDirection;
        Vector2 mInitialProjectileSpawnPosition;
        Vector2 mInitialSourcePosition;

        public GroundDrillProjectileEffect(EffectConfig config, World world) : base(config, world)
        {
            mDuration = 0.0f; // Spawns until it reaches a final number
            mGroundDrillProjectileSpawnCount = 0;
            mGroundDrillProjectileTotalCount = 0;
            mInitialDirection = Vector2.Zero;
            mInitialProjectileSpawnPosition = Vector2.Zero;
            mInitialSourcePosition = Vector2.Zero;

            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);

            SetProperties(config.Properties);
        }

        /// <summary>
        /// Copies only DrillProjectile and SpawnSound into mProperties; any other key passed here
        /// is ignored.
        /// </summary>
        public override void SetProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("DrillProjectile"))
            {
                mProperties["DrillProjectile"] = properties["DrillProjectile"];
            }
            if (properties.ContainsKey("SpawnSound"))
            {
                mProperties["SpawnSound"] = properties["SpawnSound"];
            }
        }

        public override void ApplyEffect()
        {
            float charge = 0f;
            if (mProperties.ContainsKey("AbilityCharge"))
            {
                charge = float.Parse(mProperties["AbilityCharge"], CultureInfo.InvariantCulture);
            }
            // Truncated linear scale: charge 50 gives 6 + (int)(6 * 0.5) = 9, and charge 33 gives
            // 6 + (int)1.98 = 7.
            mGroundDrillProjectileTotalCount = GROUND_DRILL_MIN_PROJECTILES + (int)((GROUND_DRILL_MAX_PROJECTILES - GROUND_DRILL_MIN_PROJECTILES) * (charge / 100.0f));

            mWorld.AddGlobalEffect(this);
            // Captured once, so the row keeps its start and direction even if the source moves or
            // turns while it is laid out; the source must be a GameUnit for the cast below.
            mInitialDirection = mSource.Direction;
            mInitialProjectileSpawnPosition = ((GameUnit)mSource).GetProjectileSpawnPos();
            mInitialSourcePosition = mSource.Position;
        }

        private void spawnNextProjectile()
        {
            ProjectileConfig projectileConfig = null;
            if (mProperties.ContainsKey("DrillProjectile"))
            {
                projectileConfig = Life_After_Death_Windows_Client.Projectile.ProjectileConfigs[mProperties["DrillProjectile"]];
            }
            else
            {
                projectileConfig = Life_After_Death_Windows_Client.Projectile.ProjectileConfigs["MusicManGroundDrill"];
            }

            Vector2 direction = new Vector2(1.0f, 0.0f);

            // Determine damage to enemies for bullet spawn
            int projectileDamage = 10;

            float xDir = mInitialDirection.X;
            // Only the sign of the facing is used, and a zero X counts as facing right.
            if (xDir < 0) xDir = -1;
            else xDir = 1;
            // Example: facing left, the third projectile (count 2) lands 104 pixels left of the
            // initial spawn X, at the source's initial Y rather than the spawn point's Y.
            Vector2 projectileSpawnPos = new Vector2(mInitialProjectileSpawnPosition.X + xDir*(mGroundDrillProjectileSpawnCount*52.0f), mInitialSourcePosition.Y);
            // Only the first projectile of the row gets true for the last constructor argument.
            Projectile projectile = new Projectile(LADGame.Game, mWorld, projectileSpawnPos, direction, mSource, projectileConfig, (mGroundDrillProjectileSpawnCount > 0 ? false : true));

            // Set projectile attributes
            if (projectileDamage > 0)
                projectile.DamageAmount = projectileDamage;

            // Zero velocity keeps each projectile where it was placed.
            projectile.SetMoveVelocity(new Vector2(0, 0));

            if (mProperties.ContainsKey("AbilityCharge"))
            {
                projectile.SetProperty("AbilityCharge", mProperties["AbilityCharge"]);
            }

            // Spawn projectile into the game
            mWorld.AddGameObject(projectile);

            mGroundDrillProjectileSpawnCount++;

            if (mProperties.ContainsKey("SpawnSound"))
            {
                SoundManager.Controller.PlaySound(mProperties["SpawnSound"]);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
            {
                return;
            }
            
            base.Update(gameTime);

            // Spawn the next drill projectile if needed
            if (gameTime.TotalGameTime.TotalSeconds - mLastUpdate >= GROUND_DRILL_PROJECTILE_SPAWN_INTERVAL)
            {
                // At most one projectile is added per frame, so a slow frame rate stretches the
                // row out in time instead of catching up.
                spawnNextProjectile();

                mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            }

            // If the final projectile count is hit, stop spawning them!
            if (mGroundDrillProjectileSpawnCount == mGroundDrillProjectileTotalCount)
            {
                // Exact equality holds because the count rises by one per spawn and is checked on
                // every frame after spawning.
                Kill();
            }
        }
    }
}
