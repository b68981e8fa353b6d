/*
 * Controls a heavy enemy. Each time a ticket is requested, RequestSched chooses between a recoil
 * wait, the attack schedule and doing nothing. The attack schedule chases the player until in
 * range, then runs HeavyAttack until the animation ends, and switches to the flinch schedule when
 * Cond_ShouldFlinch holds.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace Life_After_Death_Windows_Client
{
    class HeavyAI : EnemyAI
    {
        // Heavy Attack Schedule
        protected AISchedule Sched_Attack;

        /// <summary>
        /// Runs on every tick of its task: the unit stops, turns toward the player and stays in the
        /// melee state.
        /// </summary>
        protected AIAction HeavyAttack = new AIAction(delegate(GameTime gameTime, Enemy ai)
            {
                ai.SetXVelocity(0);
                ai.SetYVelocity(0);
                Player player = ai.World.GetPlayer();
                Vector2 direction = player.Position - ai.Position;
                direction.Normalize();
                ai.Direction = direction;
                ai.State.changeState((int)HeavyEnemy.HEAVY_ENEMY_STATE.MELEE, 0);
                // ChangedFrame limits the hit to the tick on which the animation enters frame 9,
                // so a frame that lasts several ticks still hits once. Targets are players within
                // the active ability's range in the facing direction, and the sound plays only
                // when Use succeeds.
                if (ai.CurAnimation.CurFrame == 9 && ai.CurAnimation.ChangedFrame)
                    {
                        if (ai.Abilities["HeavyEnemyAttack"].Use(gameTime, ai, ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange, false, ai.Direction), ai.World))
                        {
                            SoundManager.Controller.PlaySound("Creature Footstep 02");
                        }
                        
                    }
            }
        );


        public HeavyAI(string name, int reactionTime)
            : base(name, reactionTime)
        {
        }

        protected override bool load()
        {
            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange), new TimeSpan(0, 0, 0, 3, 0), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(HeavyAttack, Cond_AnimationEnding));
            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);
            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule sched = null;
            // If still recoiling from the previous ticket, wait it out
            DateTime now = System.DateTime.Now;

            // The recoil wait measures wall-clock time from DateTime.Now, not game time.
            if (now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                sched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime);
                sched.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);
                return new AITicket(sched);
            }
            else
            {
                // Ability is ready and few attacks are under way, attack player
                if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 4)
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
                    sched = Sched_DoNothing;
                    return new AITicket(sched);
                }
            }


        }
    }
}
