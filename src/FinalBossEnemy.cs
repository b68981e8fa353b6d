/*
 * Drives the final boss, a three-phase enemy whose phase follows its remaining health. Its state
 * machine steps through smash, chop, laser and a missile sequence: opening the launch doors,
 * idling open, launching and closing. Each Think call updates the phase and turns the boss toward
 * the player. It then picks the animation for the current state, fires missiles on chosen launch
 * frames and tracks whether the doors are open, before handing on to the base Enemy logic.
 * LaunchDoorsOpen links the states: the open and close animations set and clear it, and the idle
 * state reads it to pick its animation. The boss registers itself with the world as current boss
 * and clears that on death.
 */
using System;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class FinalBossEnemy : Enemy
    {
        public enum FINALBOSS_STATE
        {
            /// <summary>
            /// Numbering starts at 11, which keeps these states apart from the GameUnit.UNIT_STATE
            /// values shared by the same state machine.
            /// </summary>
            ATTACK_SMASH = ENEMY_STATE.NEXT,
            ATTACK_CHOP,
            ATTACK_LASER,
            ATTACK_MISSILE_OPEN,
            ATTACK_MISSILE_OPENIDLE,
            ATTACK_MISSILE_LAUNCH,
            ATTACK_MISSILE_CLOSE,
        };

        // FinalBossAI's names. IDLE is the unit idle state, where Think shows Idle or OpenIdle.
        public enum FinalBossStates
        {
            /// <summary>
            /// Each name maps onto the FINALBOSS_STATE value of the same state, so a state set
            /// under one enum reads the same under the other; COOKING is the smash.
            /// </summary>
            IDLE = (int)GameUnit.UNIT_STATE.IDLE,
            COOKING = FINALBOSS_STATE.ATTACK_SMASH,
            CHOP = FINALBOSS_STATE.ATTACK_CHOP,
            LASER = FINALBOSS_STATE.ATTACK_LASER,
            OPEN_MISSILE_LAUNCH = FINALBOSS_STATE.ATTACK_MISSILE_OPEN,
            IDLE_MISSILE_OPEN = FINALBOSS_STATE.ATTACK_MISSILE_OPENIDLE,
            MISSILE_LAUNCH = FINALBOSS_STATE.ATTACK_MISSILE_LAUNCH,
            CLOSE_MISSILE_LAUNCH = FINALBOSS_STATE.ATTACK_MISSILE_CLOSE
        };

        public static double FINALBOSS_TAUNT_INTERVAL = 30;

        public double LastTauntTime { get; set; }
        public bool LaunchDoorsOpen { get; set; }
        public int LastPhase3Attack { get; set; }
        public bool MissilesDoneLaunching { get; set; }
        /// <summary>
        /// Starts at 1 and only UpdatePhase moves it, to 2 or 3; it never goes back to 1.
        /// </summary>
        public int Phase { get; set; }

        public FinalBossEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML, controller)
        {
            // Starts facing left, moving left at a horizontal speed of 1.
            mDirection = new Vector2(-1, 0);
            SetXVelocity(mDirection.X * 1f);
            SetYVelocity(mDirection.Y * 1f);
            mSpriteFlipInitialXDir = true;

            LastTauntTime = 0;

            SoundManager.Controller.PlaySound("finalbosstaunt");
            LaunchDoorsOpen = false;
            MissilesDoneLaunching = false;
            LastPhase3Attack = 0;
            Phase = 1;
            this.mHasShadow = false;
            defaultIdle = false;
            // Registers as the world's current boss; Die clears this again.
            world.SetCurBoss(this);
        }


        public void UpdatePhase(GameTime gameTime)
        {
            // Example: 30 of 100 health gives 0.30, which enters phase 3; 50 of 100 gives 0.50 and
            // phase 2. Above 0.66 nothing changes. The Phase checks make each switch happen once,
            // so the taunt plays only on a change. A boss healed from below a third back above it
            // drops from phase 3 to 2.
            float percentHealth = (float)mCurHealth / (float)mMaxHealth;
            bool changed = false;
            if (percentHealth <= .33f && Phase != 3)
            {
                // The launch doors are marked closed when phase 3 begins, so the IDLE state falls
                // back to the plain idle animation.
                LaunchDoorsOpen = false;
                changed = true;
                Phase = 3;
            }
            else if (percentHealth > .33f && percentHealth <= .66f && Phase != 2)
            {
                changed = true;
                Phase = 2;
            }

            if (changed)
            {
                SoundManager.Controller.PlaySound("finalbosstaunt");
            }
        }







        public override Vector2 GetProjectileSpawnPos()
        {
            return GetProjectileSpawnPos(null);
        }

        public override Vector2 GetProjectileSpawnPos(ProjectileConfig projCfg)
        {
            // The spawn X is the bounding box edge on the side the boss faces.
            if (mDirection.X < 0)
            {
                mProjectileSpawnPos.X = mBoundingBox.Left;
            }
            else
            {
                mProjectileSpawnPos.X = mBoundingBox.Right;
            }

            if (projCfg != null && projCfg.Properties.ContainsKey("ProjectileName") && projCfg.Properties["ProjectileName"].Equals("FinalBossLaser"))
            {
                // The laser always comes out 125 below the top of the box, so it fires at one
                // fixed height.
                mProjectileSpawnPos.Y = this.mBoundingBox.Top + 125;
            }
            else
            {
                // Other projectiles start up to a quarter of the box height above the position;
                // with a height of 200 the offset is 0 to 49, since Next excludes its upper bound.
                mProjectileSpawnPos.Y = mPosition.Y - mGame.RandomNumber.Next(0, mBoundingBox.Height / 4);
            }
            return mProjectileSpawnPos;
        }

        public override Vector2 GetProjectileSpawnPos(Vector2 direction)
        {
            // Same as above, except the side comes from the given direction and the height is
            // always random.
            if (direction.X < 0)
            {
                mProjectileSpawnPos.X = mBoundingBox.Left;
            }
            else
            {
                mProjectileSpawnPos.X = mBoundingBox.Right;
            }
            mProjectileSpawnPos.Y = mPosition.Y - mGame.RandomNumber.Next(0, mBoundingBox.Height / 4);
            return mProjectileSpawnPos;
        }

        public override void PlayDeathSound()
        {
            SoundManager.Controller.PlaySound("giant die");
        }

        protected override void Think(GameTime gameTime)
        {
            UpdatePhase(gameTime);
            Player player = mWorld.GetPlayer();
            // Faces the player, since the chop and the laser only find a player on the side faced.
            mDirection.X = player.Position.X < mPosition.X ? -1 : 1;

            switch (mState.State)
            {
                case (int)FINALBOSS_STATE.ATTACK_CHOP:
                    changeAnimationSequence("Chop");
                    break;
                case (int)FINALBOSS_STATE.ATTACK_LASER:
                    changeAnimationSequence("Laser");
                    break;
                case (int)FINALBOSS_STATE.ATTACK_SMASH:
                    changeAnimationSequence("Smash");
                    break;
                case (int)FINALBOSS_STATE.ATTACK_MISSILE_OPEN:
                    changeAnimationSequence("Open");
                    // The doors count as open once the last frame shows, or when the animation has
                    // stopped back on frame 0, so a run that has already stopped is still caught.
                    if(mCurAnimation.CurFrame == mCurAnimation.NumFrames - 1 || 
                        (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                    {
                        this.LaunchDoorsOpen = true;
                    }
                    else if(mCurAnimation.CurFrame == 2 && mCurAnimation.ChangedFrame)
                    {
                        // ChangedFrame limits the sound to the update in which frame 2 first
                        // shows, because Think runs on every update.
                        SoundManager.Controller.PlaySound("giant open");
                    }
                    break;
                case (int)FINALBOSS_STATE.ATTACK_MISSILE_OPENIDLE:
                    changeAnimationSequence("OpenIdle");
                    break;
                case (int)FINALBOSS_STATE.ATTACK_MISSILE_LAUNCH:
                    changeAnimationSequence("Launch");
                    // Phase 3 launches on frames 4, 8 and the last frame, up to three missiles per
                    // launch; earlier phases launch one, on frame 4. ChangedFrame keeps a frame
                    // from firing again on each update it stays shown.
                    if (this.Phase == 3)
                    {
                        if ((mCurAnimation.CurFrame == 8 || mCurAnimation.CurFrame == 4 || mCurAnimation.CurFrame == mCurAnimation.NumFrames - 1)
                            && mCurAnimation.ChangedFrame)
                        {
                            this.SpawnMissileProjectile();
                        }
                    }
                    else
                    {
                        if (mCurAnimation.CurFrame == 4 && mCurAnimation.ChangedFrame)
                        {
                            this.SpawnMissileProjectile();
                        }
                    }
                    break;
                case (int)FINALBOSS_STATE.ATTACK_MISSILE_CLOSE:
                    changeAnimationSequence("Close");

                    // Clearing the flag lets the IDLE state go back to the plain idle animation.
                    if (mCurAnimation.CurFrame == mCurAnimation.NumFrames - 1 ||
                        (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                    {
                        this.LaunchDoorsOpen = false;
                    }
                    break;
                case (int)GameUnit.UNIT_STATE.IDLE:
                    // While the doors are open, idling uses the open idle, so the doors do not
                    // seem to snap shut between missile states.
                    if (LaunchDoorsOpen)
                    {
                        changeAnimationSequence("OpenIdle");
                    }
                    else
                    {
                        changeAnimationSequence("Idle");
                    }
                    break;
            }

            // Base logic runs after the animation for this update is chosen.
            base.Think(gameTime);
        }

        public virtual Vector2 GetOverheadEffectPos()
        {
            // Horizontal centre of the box, 50 below its top; missiles start from here.
            return new Vector2(mBoundingBox.Left + mBoundingBox.Width/2,
                mBoundingBox.Top + 50);
        }

        private void SpawnMissileProjectile()
        {
            ProjectileConfig projCfg = Projectile.ProjectileConfigs["FinalBossMissile"];
            
            // Missiles go straight up from above the boss, with X jittered from -30 to 30
            // inclusive, since Next excludes 31.
            Vector2 projDir = new Vector2(0, -1);
            int projDamage = 10;

            Vector2 pos = GetOverheadEffectPos();
            pos.X += LADGame.Game.RandomNumber.Next(-30, 31);
            Projectile proj = new Projectile(LADGame.Game,
                mWorld,
                pos,
                projDir,
                this,
                projCfg,
                false);

            if (projDamage > 0)
            {
                // Sets the projectile's damage to 10 after it is built from the config.
                proj.DamageAmount = projDamage;
            }

            SoundManager.Controller.PlaySound("Explosion 01");

            mWorld.AddGameObject(proj);
        }

        public override void Die()
        {
            // The boss is cleared from the world before the base death logic runs.
            mWorld.SetCurBoss(null);
            base.Die();
        }

    }
}
