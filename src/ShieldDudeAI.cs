/*
 * Chooses behaviour for the shield enemy each time RequestSched is called. It turns to face the
 * player, idles while the previous ticket's recoil runs, attacks when the ability is ready and
 * fewer than 5 offensive tickets are out, and otherwise does nothing. load builds the attack and
 * turn schedules that RequestSched hands out, so it must run first. The attack schedule chases
 * horizontally, then vertically, then fires the ranged ability, and it branches to turning or
 * dying when their conditions hold.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class ShieldDudeAI : EnemyAI
    {
        protected AISchedule Sched_Attack;
        protected AISchedule Sched_TurnAround;

        /// <summary>
        /// The ability fires only on the update where the animation has just entered frame 1, so it
        /// is used once per loop; the sound plays only when Use reports success.
        /// </summary>
        protected AIAction ShieldAttack = new AIAction(
            delegate(GameTime gameTime, Enemy ai)
            {
                ai.SetXVelocity(0f);
                ai.SetYVelocity(0f);
                ai.State.changeState((int)ShieldDudeEnemy.SHIELD_DUDE_STATE.ATTACK_RANGED, 0);

                if (ai.CurAnimation.CurFrame == 1 && ai.CurAnimation.ChangedFrame)
                {
                    if (ai.Abilities["ShieldDudeRanged"].Use(gameTime, ai, new List<GameObject>(), ai.World))
                    {
                        SoundManager.Controller.PlaySound("laser shot");
                    }
                }
            }
        );

        protected AIAction TurnAround = new AIAction(
            delegate(GameTime gameTime, Enemy ai)
            {
                ai.SetXVelocity(0f);
                ai.SetYVelocity(0f);
                ai.State.changeState((int)ShieldDudeEnemy.SHIELD_DUDE_STATE.TURN, 0);
                // At frame 25 the enemy takes a unit vector toward the player as its direction.
                if (ai.CurAnimation.CurFrame == 25)
                {
                    Vector2 dirVect = ai.World.GetPlayer().Position - ai.Position;
                    dirVect.Normalize();
                    ai.Direction = dirVect;
                }
            }
        );

        public ShieldDudeAI(String name, int reactionTime)
            : base(name, reactionTime)
        {

        }

        protected override bool load()
        {
            // Both schedules can branch to Sched_Die through the health condition, so death can
            // interrupt either a turn or an attack.
            Sched_TurnAround = new AISchedule(new AITask(TurnAround, Cond_AnimationEnding), new TimeSpan(0, 0, 0, 0, 800), AITicket.Involuntary);
            Sched_TurnAround.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);

            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange), new TimeSpan(0, 0, 0, 0, 500), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(Task_ChasePlayerVertical, Cond_PlayerIsInRangeVertical));
            Sched_Attack.AddTask(new AITask(ShieldAttack, Cond_AnimationEnding));
            Sched_Attack.AddSubSchedule(Sched_TurnAround, Cond_NotFacingPlayer);
            Sched_Attack.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule decidedChoice = null;
            Player player = ai.World.GetPlayer();
            Vector2 dirVector = player.Position - ai.Position;
            // Dividing X by its absolute value gives +1 or -1. An enemy facing (-1, 0) with the
            // player 50 to its right gives -1 and +1, so it turns. An X of 0 gives NaN, which
            // fails every comparison, so no turn is chosen.
            float enemySign = ai.Direction.X / Math.Abs(ai.Direction.X);
            float playerSign = dirVector.X / Math.Abs(dirVector.X);
            if ((enemySign > 0 && playerSign < 0) || (enemySign < 0 && playerSign > 0))
            {
                decidedChoice = Sched_TurnAround;
                return new AITicket(decidedChoice);
            }
            DateTime curTime = DateTime.Now;
            // If the recoil time is not up, do nothing whilst it recovers.
            if (curTime.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 &&
                prevTicket.Classification != AITicket.Null)
            {
                // The idle schedule gets the full RecoilTime rather than only the time left, and
                // it is classified Null.
                decidedChoice = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, AITicket.Null);
                return new AITicket(decidedChoice);
            }

            // An attack is chosen only when the active ability is off cooldown and the world
            // controller's count of issued offensive tickets is below 5.
            if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 5)
            {
                decidedChoice = Sched_Attack;
            }
            if (decidedChoice != null)
            {
                return new AITicket(decidedChoice);
            }

            decidedChoice = Sched_DoNothing;
            return new AITicket(decidedChoice);
        }
    }
}
