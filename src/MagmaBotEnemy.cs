/*
 * An enemy with a ranged attack. In its extra ATTACK_RANGED state it switches to the "Attack"
 * animation before the base Enemy logic runs, and it reports where projectiles should spawn
 * relative to its bounding box and facing.
 */
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class MagmaBotEnemy : Enemy
    {
        public enum MAGMABOT_ENEMY_STATE
        {
            /// <summary>
            /// The first state after the base Enemy's (11), so it does not clash with them.
            /// </summary>
            ATTACK_RANGED = ENEMY_STATE.NEXT
        }



        public MagmaBotEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller) :
            base(game, world, position, configXML, controller)
        {
            this.mSpriteFlipInitialXDir = true;
        }

        protected override void Think(GameTime gameTime)
        {
            int state = mState.State;

            switch (state)
            {
                case (int)MAGMABOT_ENEMY_STATE.ATTACK_RANGED:
                    changeAnimationSequence("Attack");
                    break;
                default:
                    break;
            }

            // The state's animation is set first, then the base Enemy behaviour runs for every
            // state.
            base.Think(gameTime);
        }

        public override Vector2 GetProjectileSpawnPos()
        {
            // Spawns 30 px beyond the edge the bot faces and 145 px above its position; a
            // direction X of zero counts as facing right. Example: Left 400 facing left gives X
            // 370.
            if (mDirection.X < 0)
            {
                mProjectileSpawnPos.X = mBoundingBox.Left - 30;
            }
            else
            {
                mProjectileSpawnPos.X = mBoundingBox.Right + 30;
            }

            mProjectileSpawnPos.Y = mPosition.Y - 145;

            return mProjectileSpawnPos;
        }
    }


}
