using Microsoft.Xna.Framework;
using System;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Heavy drilling enemy: chases and strikes, and while attacking can occasionally switch to a
    /// drill attack.
    /// </summary>
    class CorruptedHeavyAI : EnemyAI
    {
        protected AISchedule Sched_Attack = null;
        protected AISchedule Sched_DrillAttack = null;

        protected AIAction CorruptedHeavyAttack = (Microsoft.Xna.Framework.GameTime gameTime, Enemy ai) =>
        {
            //stop moving
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            //orient toward the player
            Player p = ai.World.GetPlayer();
            Vector2 dir = p.Position - ai.Position;
            dir.Normalize();
            ai.Direction = dir;

            //switch poses
            ai.State.changeState((int)CorruptedHeavyEnemy.CORRUPTED_HEAVY_ENEMY_STATE.MELEE, 0);

            //announce the ability at the point that want to display it
            if (ai.CurAnimation.CurFrame == 9 && ai.CurAnimation.ChangedFrame)
            {
                //use the ability on players in range
                if (ai.Abilities["HeavyEnemyAttack"].Use(gameTime, ai, ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange,
                    ai.ActiveAbility.MaxRange, false, ai.Direction), ai.World))
                {
                    SoundManager.Controller.PlaySound("Metal Strike 01");
                }
            }
        };

        protected AIAction CorruptedHeavyDrillAttack = (Microsoft.Xna.Framework.GameTime gameTime, Enemy ai) =>
        {
            //stop moving
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            //switch poses
            ai.State.changeState((int)CorruptedHeavyEnemy.CORRUPTED_HEAVY_ENEMY_STATE.DRILL_ATTACK, 0);

            //announce the ability at the point that want to display it
            if (ai.CurAnimation.CurFrame == 15 && ai.CurAnimation.ChangedFrame)
            {
                //use the ability on players in range
                if (ai.Abilities["CorruptedHeavyDrillAttack"].Use(gameTime, ai, ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange,
                    ai.ActiveAbility.MaxRange, false, ai.Direction), ai.World))
                {
                    SoundManager.Controller.PlaySound("gas leak");
                }
            }
        };


        //Conditions
        protected AICondition Cond_DrillAttack = (Microsoft.Xna.Framework.Game game, Enemy ai) =>
        {
            // Only when the player stands inside the drill ability's own range band is the random
            // roll made.
            if (ai.IsPlayerWithinRange(ai.Abilities["CorruptedHeavyDrillAttack"].MinRange, ai.Abilities["CorruptedHeavyDrillAttack"].MaxRange))
            {
                Random rand = new Random();

                int choice = rand.Next(1000);
                // Next(1000) returns 0 to 999, so 0 to 10 is an 11 in 1000 chance per check.
                if (choice <= 10)
                {
                    return true;
                }
            }
            return false;
        };

        public CorruptedHeavyAI(string name, int reactionTime)
            : base(name, reactionTime)
        {

        }

        protected override bool load()
        {
            //Sched_Attack
            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange),
                new TimeSpan(0, 0, 0, 3, 0), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(CorruptedHeavyAttack, Cond_AnimationEnding));
            // Sched_Attack flinches on Cond_ShouldFlinch, while the recoil idle below uses
            // Cond_HitByPlayer.
            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);

            Sched_DrillAttack = new AISchedule(new AITask(CorruptedHeavyDrillAttack, Cond_AnimationEnding),
                new TimeSpan(0, 0, 0, 3, 0), AITicket.Offensive);

            // The drill is reached only as a sub-schedule of the normal attack, never straight
            // from RequestSched.
            Sched_Attack.AddSubSchedule(Sched_DrillAttack, Cond_DrillAttack);

            return true;
        }

        /// <summary>
        /// Returns an AISchedule for the corrupted heavy's AI to use
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="prevTicket"></param>
        /// <param name="ai">The Enemy for which this ticket is being created</param>
        /// <returns></returns>
        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule bestSched = null;

            //are we still buffering?
            if (DateTime.Now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                //Have the heavy do nothing for the given recoil time
                bestSched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, AITicket.Null);
                bestSched.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);
                return new AITicket(bestSched);

            }

            // Decide what is the best scedule.  Attack first.
            if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 5)
            {
                bestSched = Sched_Attack;
            }

            if (bestSched != null)
            {
                return new AITicket(bestSched);
            }
            else
            {
                bestSched = Sched_DoNothing;
                return new AITicket(bestSched);
            }
        }

    }
}
