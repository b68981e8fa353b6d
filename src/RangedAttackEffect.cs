using System;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    /**
     * Handles a "ranged attack", that will spawn projectiles for a controller,
     * that determines who / what to target if needed in any way. For example,
     * merely needs to either spawn projectiles in a number of directions, or
     * one per target
     */
    public class RangedAttackEffect : Effect
    {
        private int mMinDamageAmount;
        private int mMaxDamageAmount;
        private int mMinProjectileCount;
        private int mMaxProjectileCount;
        private string mProjectileId;
        private bool mMirrorProjectile;
        private float mMinProjectileVelocityX;
        private float mMaxProjectileVelocityX;
        

        public RangedAttackEffect(EffectConfig config, World world)
            : base(config, world)
        {
            mMinDamageAmount = mMaxDamageAmount = 0;
            mMinProjectileCount = mMaxProjectileCount = 1;
            // Only the Min field is set; mMaxProjectileVelocityX is set later by SetFromConfig,
            // which copies Min when there is no Max.
            mMinProjectileVelocityX = mMinProjectileVelocityX = 0f;
            mMirrorProjectile = false; // by default

            SetFromConfig(config);
        }

        public RangedAttackEffect(EffectConfig config, World world, int damage)
            : base(config, world)
        {
            // This constructor damage is the default; SetFromConfig replaces it when the config
            // has MinDamage, MaxDamage or Damage.
            mMinDamageAmount = mMaxDamageAmount = damage;
            mMinProjectileCount = mMaxProjectileCount = 1;

            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);

            if (config.Properties.ContainsKey("MinDamage"))
            {
                mMinDamageAmount = int.Parse(config.Properties["MinDamage"]);
            }

            if (config.Properties.ContainsKey("MaxDamage"))
            {
                mMaxDamageAmount = int.Parse(config.Properties["MaxDamage"]);
            }
            else
            {
                // With no MaxDamage the range collapses to a single value, e.g. MinDamage 8 gives
                // 8..8.
                mMaxDamageAmount = mMinDamageAmount;
            }

            if (config.Properties.ContainsKey("MinProjectileCount"))
            {
                mMinProjectileCount = int.Parse(config.Properties["MinProjectileCount"]);
            }

            if (config.Properties.ContainsKey("MaxProjectileCount"))
            {
                mMaxProjectileCount = int.Parse(config.Properties["MaxProjectileCount"]);
            }
            else
            {
                mMaxProjectileCount = mMinProjectileCount;
            }

            if (config.Properties.ContainsKey("MinProjectileVelocityX"))
            {
                mMinProjectileVelocityX = float.Parse(config.Properties["MinProjectileVelocityX"],
                    System.Globalization.CultureInfo.InvariantCulture);
            }

            if (config.Properties.ContainsKey("MaxProjectileVelocityX"))
            {
                mMaxProjectileVelocityX = float.Parse(config.Properties["MaxProjectileVelocityX"],
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                mMaxProjectileVelocityX = mMinProjectileVelocityX;
            }

            // Legacy effect property parsing ===

            if (config.Properties.ContainsKey("ProjectileCount"))
            {
                mMinProjectileCount = mMaxProjectileCount = int.Parse(config.Properties["ProjectileCount"]);
            }

            if (config.Properties.ContainsKey("Damage"))
            {
                mMinDamageAmount = mMaxDamageAmount = int.Parse(config.Properties["Damage"]);
            }

            if (config.Properties.ContainsKey("Projectile"))
            {
                mProjectileId = config.Properties["Projectile"];
            }
            
            if(config.Properties.ContainsKey("MirrorProjectile")) {
                mMirrorProjectile = bool.Parse(config.Properties["MirrorProjectile"]);
            }
        }

        public override void ApplyEffect()
        {
            // make projectile config with direction info
            ProjectileConfig pConfig = new ProjectileConfig(
                Projectile.ProjectileConfigs[mProjectileId]);
          
            // Only horizontal facing is kept, reduced to -1, 0 or +1; the checks below handle the
            // remaining cases.
            Vector2 dir = new Vector2(mSource.Direction.X, 0);
            if (dir.X < 0)
                dir.X = -1;
            else if (dir.X > 0)
                dir.X = 1;
            if (dir.X == 0 && mSource.Direction.Y != 0)
            {
                dir.X = 1;
                dir.Y = 0;
            }

            if (dir.X > 0 && dir.X < 1)
            {
                dir.X = 1; // flipped right
            }
            else if (dir.X < 0 && dir.X > -1)
            {
                dir.X = -1; // flipped left
            }

            // Damage parameters
            int numDamage = mMinDamageAmount;
            int numProjectiles = mMinProjectileCount;

            // Chargeable differences
            if (mProperties.ContainsKey("AbilityCharge") && mChargeable)
            {
                // AbilityCharge is a percentage; with Min 10 and Max 30 damage, a charge of 50
                // gives 10 + (int)(0.5 * 20) = 20.
                float powerPct = float.Parse(mProperties["AbilityCharge"], System.Globalization.CultureInfo.InvariantCulture) / 100f;
                if (mChargeTargets.Contains("Damage"))
                {
                    int maxDmg = mMaxDamageAmount - mMinDamageAmount;
                    // Cast to int truncates, so a charged value only reaches the maximum at a
                    // charge of 100.
                    numDamage = mMinDamageAmount + (int) (powerPct * maxDmg);
                }
                if (mChargeTargets.Contains("ProjectileCount"))
                {
                    int maxProjCount = mMaxProjectileCount - mMinProjectileCount;
                    numProjectiles = mMinProjectileCount + (int) (powerPct * maxProjCount);
                }
                if (mChargeTargets.Contains("ProjectileVelocityX"))
                {
                    float maxProjVelX = mMaxProjectileVelocityX - mMinProjectileVelocityX;
                    float velX = mMinProjectileVelocityX + powerPct * maxProjVelX;
                    // The velocity is written into this effect's own copy of the projectile config
                    // as the projectile parses it, so both min and max give one fixed speed.
                    pConfig.Properties["MinVelocityX"] = velX.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    pConfig.Properties["MaxVelocityX"] = velX.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // Start the projectiles at the source's spawn position
            Vector2 spawnPos = ((GameUnit)mSource).GetProjectileSpawnPos(pConfig);

            // If multiple projectiles to spawn, spread them vertically
            if (numProjectiles > 1)
            {
                // Moves the first spawn up by half the column height, 20 pixels per projectile,
                // e.g. 3 projectiles start 30 above and end 10 below.
                spawnPos.Y -= ((numProjectiles * 20) / 2);
            }

            for (int i = 0; i < numProjectiles; i++)
            {
                if (pConfig.Properties.ContainsKey("DirType") && pConfig.Properties["DirType"].Equals("TargetCenter")
                    && mTargets.Count > 0)
                {
                    // Change projectile spawn direction so it targets the center of
                    // the first target in the list of targets
                    GameObject tgt = mTargets[0];

                    Rectangle bounds = tgt.GetBoundingBox();
                    Point tgtPos = bounds.Center;

                    // Aims from the current spawn point at the first target's center, so each
                    // projectile in the column gets a slightly different angle.
                    dir = new Vector2(tgtPos.X, tgtPos.Y) - spawnPos;
                    dir.Normalize();
                }

                Projectile rArrow = new Projectile(LADGame.Game, mWorld, spawnPos, dir, mSource,
                    pConfig, i == 0);
                // Zero damage leaves the projectile's own default damage in place.
                if (numDamage > 0)
                {
                    rArrow.DamageAmount = numDamage;
                }
                mWorld.AddGameObject(rArrow);

                // if mirroring, spawn in the other direction too
                if (mMirrorProjectile)
                {
                    // The mirrored shot flies the other way from the mirrored spawn point, at the
                    // height of its main shot; dir and spawnPos stay as they are for the next one.
                    Vector2 mirrorDir = new Vector2(-dir.X, dir.Y);
                    Vector2 mirrorPos = ((GameUnit)mSource).GetProjectileSpawnPos(mirrorDir, pConfig);
                    mirrorPos.Y = spawnPos.Y;
                    rArrow = new Projectile(LADGame.Game, mWorld, mirrorPos, mirrorDir, mSource,
                        pConfig, i == 0);
                    if (numDamage > 0)
                    {
                        rArrow.DamageAmount = numDamage;
                    }
                    mWorld.AddGameObject(rArrow);
                }

                // Adjust y position for each projectile
                spawnPos.Y += 20;
            }
            Kill();
        }
    }
}
