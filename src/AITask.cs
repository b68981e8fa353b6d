/*
 * Pairs an action with an end condition. Each Run checks the condition first and, while it is
 * false, performs the action once and reports unfinished. Once the condition holds, Run returns
 * true without acting.
 */
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    public class AITask
    {
        private AIAction mAction;
        private AICondition mCondition;

        public AITask(AIAction action, AICondition endCondition)
        {
            mAction = action;
            mCondition = endCondition;
        }

        public bool Run(Microsoft.Xna.Framework.Game game, Enemy ai, GameTime gameTime)
        {
            if (!mCondition(game,ai))
            {
                mAction(gameTime, ai);

                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
