/*
 * Gives the saw bot enemy a patrol-then-attack behaviour built from schedules. load builds a
 * wander schedule that walks horizontally, reversing at the world edge or at random, and hands off
 * to an attack schedule when the player comes within chase distance. The attack schedule chases
 * until the player is in range, then runs the melee action, which uses the SawBotMelee ability on
 * animation frame 9. Both schedules switch to the inherited flinch schedule when the player hits
 * the bot. RequestSched idles the bot through the previous ticket's recoil time and otherwise
 * returns the wander schedule.
 */
using System;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class SawBotAI : EnemyAI
    {
        protected AISchedule Sched_Attack = null;
        protected AISchedule Sched_Wander = null;

        //============================================================================
        //Actions
        //============================================================================
        protected AIAction MeleeAttack = (Microsoft.Xna.Framework.GameTime gameTime, Enemy ai) =>
        {
            //stop moving
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            //orient toward the player
            Player p = ai.World.GetPlayer();
            Vector2 dir = p.Position - ai.Position;
            // Skipping the zero vector keeps the last direction when the player sits exactly on
            // the bot, since normalizing a zero-length Vector2 yields NaN components.
            if (dir != Vector2.Zero)
            {
                dir.Normalize();
                ai.Direction = dir;
            }

            ai.State.changeState((int)SawBotEnemy.SAWBOT_ENEMY_STATE.MELEE, 0);

            //announce the ability at the point that want to display it
            if (ai.CurAnimation.CurFrame == 9 && ai.CurAnimation.ChangedFrame)
            {
                //use the ability on players in range
                if (ai.Abilities["SawBotMelee"].Use(gameTime, ai, ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange,
                    ai.ActiveAbility.MaxRange, false, ai.Direction), ai.World))
                {
                    SoundManager.Controller.PlaySound("Circular Saw 05");
                }
            }
        };
        //============================================================================
        //Tasks
        //============================================================================
        //Saw bot's wander task
        protected AIAction Task_Wander = (Microsoft.Xna.Framework.GameTime gameTime, Enemy ai) =>
        {
            // Changing state only when the bot is not already MOVING keeps the state from being
            // set again on every call.
            if (ai.State.State != (int)GameUnit.UNIT_STATE.MOVING)
            {
                ai.State.changeState((int)GameUnit.UNIT_STATE.MOVING);
            }
            //Move along the current direction
            ai.SetXVelocity(ai.Direction.X * 2.3f);
            // Wander speed is 2.3 times the direction's X component, and vertical speed is held at
            // zero so the patrol stays horizontal.
            ai.SetYVelocity(0);

            //check if you are at the edge of the world
            Vector2 newPos = ai.Position + ai.Velocity;
            Rectangle moveTestBoundingBox = ai.GetBoundingBox();
            // The test box is moved to where the next step would put the bot, with newPos as its
            // bottom centre; a 40 by 60 box at newPos (100, 200) lands at (80, 140).
            moveTestBoundingBox.X = (int)(newPos.X - moveTestBoundingBox.Width / 2);
            moveTestBoundingBox.Y = (int)(newPos.Y - moveTestBoundingBox.Height);

            if (!ai.World.IsBoundingBoxInWorldBounds(moveTestBoundingBox))
            {
                Vector2 flipped = ai.Direction;
                flipped.X *= -1;
                ai.Direction = flipped;
            }

            //Change Direction at random
            Random rand = new Random();
            // Next(1000) returns 0 to 999, so values 0 through 5 turn the bot round on 6 of every
            // 1000 calls.
            if (rand.Next(1000) <= 5)
            {
                Vector2 turned = ai.Direction;
                turned.X *= -1;
                ai.Direction = turned;
            }
        };

        public SawBotAI(string name, float reactionTime)
            : base(name, reactionTime)
        {
            ReactionTime = reactionTime;
        }

        protected override bool load()
        {
            //create and initialize Sched_Wander
            Sched_Wander = new AISchedule(new AITask(Task_Wander, Cond_NeverSatisfied),
                new TimeSpan(0, 0, 0, 2, 0), AITicket.Evasive);
            Sched_Wander.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);

            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange),
                new TimeSpan(0, 0, 0, 2, 0), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(MeleeAttack, Cond_AnimationEnding));
            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);

            // Sched_Attack is passed by its current value, so this line must stay after
            // Sched_Attack is built; earlier, the wander schedule would receive null.
            Sched_Wander.AddSubSchedule(Sched_Attack, Cond_PlayerInChaseDistance);

            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule bestSched = null;

            //are we still buffering?
            if (DateTime.Now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                //Have the saw bot do nothing for the given recoil time
                bestSched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, AITicket.Null);
                bestSched.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);
                return new AITicket(bestSched);

            }

            // Outside the recoil window the bot goes back to wandering; attacking is reached only
            // through the wander schedule's sub-schedule.
            bestSched = Sched_Wander;

            if (bestSched != null)
            {
                return new AITicket(bestSched);
            }
            else
            {
                // Sched_DoNothing is the fallback only while Sched_Wander is still null, that is,
                // before load has run.
                bestSched = Sched_DoNothing;
                return new AITicket(bestSched);
            }
            
        }
    }
}
