/*
 * An enemy that starts moving left at unit speed with NoClip set, loops an engine sound while idle
 * and plays a drop animation for its two drop states. Its lifetime is set to 60 with dying on
 * expiry turned off. It overrides the death sound with an empty method and places projectile
 * spawns at its leading edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Life_After_Death_Windows_Client
{
    class DropshipEnemy : Enemy
    {
        public enum DROPSHIP_STATE
        {
            /// <summary>
            /// Numbering continues from ENEMY_STATE.NEXT, so DROP, DROP_CLOSEDOORS and FLYAWAY take
            /// NEXT, NEXT + 1 and NEXT + 2.
            /// </summary>
            DROP = ENEMY_STATE.NEXT,
            DROP_CLOSEDOORS,
            FLYAWAY
        };
        /// <summary>
        /// Stays null until the first idle Think creates it, and is reused after that.
        /// </summary>
        SoundEffectInstance mIdleSoundEffect;

        public DropshipEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML, controller)
        {
            // Velocity is direction times 1, so the ship starts moving at (-1, 0).
            mDirection = new Vector2(-1, 0);
            SetXVelocity(mDirection.X * 1);
            SetYVelocity(mDirection.Y * 1);
            mSpriteFlipInitialXDir = true;

            mLifetime = 60;
            mDieOnLifetimeExpired = false;
            mIdleSoundEffect = null;

            NoClip = true;
        }


        public override Vector2 GetProjectileSpawnPos()
        {
            // Projectiles leave from the leading edge: the left edge when heading left, and the
            // right edge otherwise, including when X is exactly 0.
            if(mDirection.X < 0)
            {
                mProjectileSpawnPos.X = mBoundingBox.Left;
            }
            else
            {
                mProjectileSpawnPos.X = mBoundingBox.Right;
            }

            // Y is a fixed 68 above the position, whatever the bounding box height.
            mProjectileSpawnPos.Y = mPosition.Y - 68;

            return mProjectileSpawnPos;
        }




        protected override void Think(GameTime gameTime)
        {
            Player player = mWorld.GetPlayer();

            // FLYAWAY has no case here, so in that state only the base Think runs.
            switch (mState.State)
            {
                // While idle the loop sound is created once and reused. It is restarted whenever
                // it is not playing.
                case (int)GAME_UNIT_STATE.IDLE:
                    {
                        if (mIdleSoundEffect == null)
                        {
                            mIdleSoundEffect = SoundManager.Controller.PlaySound("Large Power Source Loop");
                        }
                        else if (mIdleSoundEffect.State != SoundState.Playing)
                        {
                            mIdleSoundEffect.Play();
                        }
                    }
                    break;

                case (int)DROPSHIP_STATE.DROP:
                    changeAnimationSequence("Drop");
                    break;

                case (int)DROPSHIP_STATE.DROP_CLOSEDOORS:
                    changeAnimationSequence("DropReverse");
                    break;
            }

            base.Think(gameTime);
        }

        /// <summary>
        /// Left empty, so nothing plays on death.
        /// </summary>
        public override void PlayDeathSound()
        {
        }
    }
}
