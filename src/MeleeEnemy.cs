/*
 * Defines an enemy type that adds one extra state, MELEE. While the enemy is in that state, Think
 * switches to the attack animation and then passes control to the base enemy logic.
 */
using Life_After_Death_Windows_Client;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class MeleeEnemy : Enemy
    {
        new public enum MELEE_ENEMY_STATE
        {
            /// <summary>
            /// Numbered from the base enum's NEXT value so that it never collides with a base
            /// state.
            /// </summary>
            MELEE = ENEMY_STATE.NEXT
        }


        //Intializes our melee enemy
        public MeleeEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML,controller)
        {

        }
        
        protected override void Think(GameTime gameTime)
        {
            int state = mState.State;

            if (state == (int)MELEE_ENEMY_STATE.MELEE)
            {
                //In the melee state the enemy plays its attack animation
                changeAnimationSequence("Attack");
            }
            // Runs after the animation change, so the base logic still handles this enemy in every
            // state, MELEE included.
            base.Think(gameTime);
        }

       
    }
}
