/*
 * An enemy type that, on each Think, picks its animation from its own two states and then hands
 * control to the base enemy logic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    class CorruptedHeavyEnemy : Enemy
    {
        public enum CORRUPTED_HEAVY_ENEMY_STATE
        {
            /// <summary>
            /// Numbering starts at ENEMY_STATE.NEXT, so MELEE takes the value of NEXT and
            /// DRILL_ATTACK the one after it.
            /// </summary>
            MELEE = ENEMY_STATE.NEXT,
            DRILL_ATTACK 
        };


        public CorruptedHeavyEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML, controller)
        {   
            mSpriteFlipInitialXDir = true;
        }


        protected override void Think(GameTime gameTime)
        {
            // Only the two states declared here change the animation. Any other state leaves the
            // current sequence as it is.
            switch (mState.State)
            {
                //  Player Melee
                case (int)CORRUPTED_HEAVY_ENEMY_STATE.MELEE:
                    changeAnimationSequence("Attack");
                    break;

                //  Drill Attack
                case (int)CORRUPTED_HEAVY_ENEMY_STATE.DRILL_ATTACK:
                    changeAnimationSequence("Drill");
                    break;
            }

            // The base Think runs after the animation is chosen, whatever the state.
            base.Think(gameTime);
        }

    }
}
