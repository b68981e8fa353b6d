/*
 * Decides a melee enemy's next action. It chases the player into range and swings, unless it is
 * still recoiling from its last action or enough enemies already hold offensive tickets.
 */
using System;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class MeleeAI : EnemyAI
    {
        protected AISchedule Sched_Attack;


        /// <summary>
        /// On each update of the attack it stops, faces the player along the normalized offset and
        /// holds the MELEE state. The hit lands only on the update that frame 9 first shows,
        /// against players within the ability's range on the faced side. A sound plays when Use
        /// reports success.
        /// </summary>
        protected AIAction MeleeAttack = new AIAction(
                (gameTime, ai) =>
                {
                    ai.SetXVelocity(0);
                    ai.SetYVelocity(0);
                    var player = ai.World.GetPlayer();
                    Vector2 direction = player.Position - ai.Position;
                    direction.Normalize();
                    ai.Direction = direction;
                    ai.State.changeState((int)MeleeEnemy.MELEE_ENEMY_STATE.MELEE, 0);
                    if (ai.CurAnimation.CurFrame == 9 && ai.CurAnimation.ChangedFrame)
                    {
                        if (ai.Abilities["MeleeEnemyMelee"].Use(gameTime, ai, 
                            ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange, false, ai.Direction), 
                            ai.World)) {
                            SoundManager.Controller.PlaySound("robot attack");
                        }
                    }
                }
            );

        public MeleeAI(string name, float reactionTime)
            : base(name, reactionTime)
        {
            ReactionTime = reactionTime;
        }

        protected override bool load()
        {
            // The attack chases until the player is in range, then swings until the animation
            // nears its end, under an Offensive ticket with a 2 second TimeSpan; a flinch can cut
            // in.
            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange), new TimeSpan(0, 0, 0, 2), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(MeleeAttack, Cond_AnimationEnding));
            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);

            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule retSched = null;


            //check if we're in the middle of something
            //AISchedules are ALWAYS interruptable despite what their name might suggest
            if (DateTime.Now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                // While the recoil of a previous non-Null ticket has not run out since it ended,
                // the enemy waits out the rest under a Null ticket and flinches if hit.
                retSched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, AITicket.Null);
                retSched.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);
                return new AITicket(retSched);
            }

            Player player = ai.World.GetPlayer();
            float dist = Vector2.Distance(ai.Position, player.Position);
            Random r = new Random();
            // The shared count caps attackers: with three offensive tickets out, a fourth melee
            // enemy does nothing even with its ability ready.
            if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 3)
            {
                retSched = Sched_Attack;
            }

            if (retSched != null)
            {
                return new AITicket(retSched);
            }

            retSched = Sched_DoNothing;
            return new AITicket(retSched);
        }
    }
}
