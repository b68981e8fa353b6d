/*
 * Shows a warning marker at a position for a random delay, then launches a missile projectile at
 * that spot and dies. The constructor builds the looping animation and adds the object to the
 * world. Run starts the timer on its first call rather than at construction, so time before the
 * first update does not count toward the delay. When the delay runs out the marker hides, fires
 * and dies, and Draw then shows nothing. The source must be a FinalBossEnemy, because its phase
 * picks the projectile config and the damage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class MissileTarget : GameObject, Drawable
    {
        /// <summary>
        /// The warning lasts a random time between LOW and HIGH seconds.
        /// </summary>
        public static float MISSILE_TARGET_DURATION_LOW = 1f; // blank warning time
        public static float MISSILE_TARGET_DURATION_HIGH = 2f; // blank warning time

        bool mVisible;

        double mLastUpdate;
        double mStartTime;
        GameObject mSource;
        float mDuration;

        public MissileTarget(Vector2 position, GameObject source, LADGame game, World world)
            : base(game, world)
        {
            mType = GameObjectType.WorldObject;
            mState.changeState((int)GAME_UNIT_STATE.ALIVE, 0);
            mPosition = position;
            mLastUpdate = 0.0;
            mStartTime = 0.0;
            
            mVisible = true;
            // Example: NextDouble 0.4 gives 1 + 0.4 * (2 - 1) = 1.4 seconds.
            mDuration = MISSILE_TARGET_DURATION_LOW + (float)LADGame.Game.RandomNumber.NextDouble() * (MISSILE_TARGET_DURATION_HIGH - MISSILE_TARGET_DURATION_LOW);

            mSource = source;

            // bounding box
            mBoundingBox = new Rectangle(0, 0, 185, 44);
            SetBoundingBoxFromPosition();

            SpriteSheet missileTargetSpriteSheet = LADGame.Game.Content.Load<SpriteSheet>(@"Sprites\Enemies\FinalBoss\missile_target\missile_target");
            Animation missileTargetAnimation = new Animation("MissileTarget", missileTargetSpriteSheet, LADGame.Game.SpriteBatch, 0, 3, 8.0f, 1.0f, true);
            missileTargetAnimation.FrameOrigin = new Vector2(0.5f, 0.5f);

            mCurAnimation = missileTargetAnimation;
            mCurAnimation.Start();

            mWorld.AddGameObject(this);

        }

        public override void Run(GameTime curTime)
        {
            if (!mVisible || IsDead)
            {
                return;
            }

            // A start time of 0.0 means the timer has not started yet, and the first Run stamps
            // the current total game time.
            if (mStartTime == 0.0)
            {
                mStartTime = curTime.TotalGameTime.TotalSeconds;
            }

            // deal damage and launch
            if (curTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration)
            {
                // Clearing mVisible first makes every later Run and Draw call return at once.
                mVisible = false;

                SpawnMissileProjectile();
                Die();
            }

            // The animation still advances on the frame that fires the missile.
            mCurAnimation.Update(curTime);

        }

        private void SpawnMissileProjectile()
        {
            string projectileType = "FinalBossMissile";
            int phase = 2;
            // The cast throws if the source is any other type, and a null source fails when Phase
            // is read.
            FinalBossEnemy finalBossSource = (FinalBossEnemy)mSource;
            // For example, in phase 3 the "FinalBossMissilePhase3" config is used with 20 damage.
            // Any other phase uses "FinalBossMissile" with 15 damage.
            if (finalBossSource.Phase == 3)
            {
                phase = 3;
                projectileType += "Phase3";
            }

            // don't know if I'm happy with just doing this directly (using projectile configs)
            ProjectileConfig missileConfig = Projectile.ProjectileConfigs[projectileType];

            // The missile starts at y = 0 directly above the marker's X and travels straight along
            // +Y.
            Vector2 startPosition = new Vector2(mPosition.X, 0f);

            Vector2 direction = new Vector2(0f, 1f);
            int amt = phase == 3 ? 20 : 15;

            var proj = new Projectile(LADGame.Game, mWorld, startPosition, direction, mSource, missileConfig, false);
            proj.FlipVertical = true;
            // The target is a 20 by 20 square centred on the marker's bounding box.
            proj.Target = new Rectangle(this.mBoundingBox.Center.X - 10, this.mBoundingBox.Center.Y - 10, 20, 20);

            if (amt > 0)
            {
                proj.DamageAmount = amt;
            }
            mWorld.AddGameObject(proj);
        }

        public override void Draw()
        {
            if (!mVisible)
            {
                return;
            }

            SpriteEffects effect = SpriteEffects.None;

            Rectangle view = mWorld.Viewport;

            // Drawing is skipped unless the position point lies inside the viewport. The point is
            // then made relative to the viewport. For example, position (500, 300) with the
            // viewport at (400, 0) draws at (100, 300).
            if (view.Contains((int)mPosition.X, (int)mPosition.Y))
            {
                Vector2 pos = mPosition;

                pos.X -= view.X;
                pos.Y -= view.Y;

                mCurAnimation.Draw(pos, effect);

            }

       }

    }


}
