using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace Life_After_Death_Windows_Client
{
    class RangedAI : EnemyAI
    {
        // Ranged Attack Schedule
        protected AISchedule Sched_Attack;

        /// <summary>
        /// Runs every tick while this task is active. The unit is held still and kept in the
        /// ranged-attack state, and the shot fires once, on the tick the animation first reaches
        /// frame 5.
        /// </summary>
        protected AIAction RangedAttack = new AIAction(delegate(GameTime gameTime, Enemy ai)
            {
                ai.SetXVelocity(0);
                ai.SetYVelocity(0);
                ai.State.changeState((int)RangedEnemy.RANGED_ENEMY_STATE.ATTACK_RANGED, 0);
                // ChangedFrame limits this to a single call per pass through frame 5. Without it,
                // every tick spent on that frame would try the ability again.
                if (ai.CurAnimation.CurFrame == 5 && ai.CurAnimation.ChangedFrame)
                    {
                        // Use runs its own checks and returns false when they fail. The sound
                        // plays only when the shot actually goes off.
                        if (ai.Abilities["RangedEnemyRanged"].Use(gameTime, ai, ai.World.GetPlayer(), ai.World))
                        {
                            SoundManager.Controller.PlaySound("Space Gun 05");
                        }
                    }
            }
        );


        public RangedAI(string name, int reactionTime)
            : base(name, reactionTime)
        {
        }

        protected override bool load()
        {
            // Chase horizontally until in range, then vertically, then wait one second, then
            // attack until the animation ends.
            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange), new TimeSpan(0, 0, 0, 1, 0), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(Task_ChasePlayerVertical, Cond_PlayerIsInRangeVertical));
            // A one-second pause, standing still and turning to the player, before the attack
            // begins.
            Sched_Attack.AddTask(new AITask(Task_FacePlayer, Cond_After1Second));
            Sched_Attack.AddTask(new AITask(RangedAttack, Cond_AnimationEnding));
            // Being hit by the player can break into the attack with the flinch schedule.
            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);
            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule sched = null;
            // If still recoiling from the previous ticket, wait it out
            DateTime now = System.DateTime.Now;

            // Waits only while the recoil window of the previous ticket is still open and that
            // ticket's Classification is not Null. For example, a ticket that ended at 10.0 s with
            // 0.5 s recoil holds the unit idle until 10.5 s.
            if (now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                // Idles for the recoil time but can still flinch while it waits.
                sched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime);
                sched.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);
                return new AITicket(sched);
            }
            else
            {
                // Ability is ready and few attacks are under way, attack player
                if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 3)
                {
                    sched = Sched_Attack;
                }

                // Return the sched chosen above, or Do Nothing
                if (sched != null)
                {
                    return new AITicket(sched);
                }
                else
                {
                    // This is the fallback when the ability is cooling down or the attack cap has
                    // been reached.
                    sched = Sched_DoNothing;
                    return new AITicket(sched);
                }
            }


        }
    }
}
