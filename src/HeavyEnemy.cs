/*
 * An Enemy that adds one extra state, MELEE. While in that state, Think switches to the "Attack"
 * animation and then runs the base enemy's per-frame logic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    class HeavyEnemy : Enemy
    {

        public enum HEAVY_ENEMY_STATE
        {
            /// <summary>
            /// Numbered from ENEMY_STATE.NEXT so it comes after the base enemy states.
            /// </summary>
            MELEE = ENEMY_STATE.NEXT,
        }

        public HeavyEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller) 
            : base(game, world, position, configXML, controller)
        {
        }

        protected override void Think(GameTime gameTime)
        {
            int state = mState.State;
            if (state == (int)HEAVY_ENEMY_STATE.MELEE)
            {
                changeAnimationSequence("Attack");
            }
            
            base.Think(gameTime);
        }

    }
}
