/*
 * Defines a torture bot's behaviour as delegates: a melee attack that faces the player and strikes
 * on one animation frame, a random sideways flip, and random and damage-driven flip and flinch
 * conditions. load wires these into an attack schedule, which chases the player until in range and
 * then attacks. Random-flip and flinch sub-schedules are attached to it, and the base class's
 * flinch schedule is allowed to chain into a flip. RequestSched gives an idle schedule while the
 * previous ticket's recoil is still running. Otherwise it gives the attack schedule when the
 * ability is ready and fewer than four offensive tickets are issued, and the base class's
 * do-nothing schedule in every other case.
 */
using Microsoft.Xna.Framework;
using System;

namespace Life_After_Death_Windows_Client
{
    class TortureBotAI : EnemyAI
    {
        protected AISchedule Sched_Attack;
        protected AISchedule Sched_Flip;

        /// <summary>
        /// The velocity is zeroed so the bot stands still while swinging, and it faces along the
        /// normalised vector toward the player.
        /// </summary>
        protected AIAction MeleeAttack = new AIAction((gameTime, ai) =>
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            Player player = ai.World.GetPlayer();

            Vector2 playerPosition = player.Position;
            Vector2 torturebotPosition = ai.Position;

            Vector2 unitDirection = playerPosition - torturebotPosition;
            unitDirection.Normalize();
            ai.Direction = unitDirection;

            ai.State.changeState((int)TortureBotEnemy.TORTUREBOT_ENEMY_STATE.MELEE, 0);

            // The hit is applied only on the update where the animation has just changed to frame
            // 9. This gives one strike per swing even though the action runs every update.
            if (ai.CurAnimation.CurFrame == 9 && ai.CurAnimation.ChangedFrame)
            {
                // Targets are players within the active ability's min and max range along the
                // facing direction. The sound plays only when Use reports success.
                if(ai.Abilities["TortureBotAttack"].Use(gameTime, ai, ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange, false, ai.Direction), ai.World))
                {
                    SoundManager.Controller.PlaySound("robot attack");
                }
            }
        });


        protected AIAction Task_Flip = new AIAction((gameTime, ai) =>
        {
            // The jump is launched only when the bot is not already flipping, so later calls
            // during the flip leave the velocity alone. For example, Next returning 0 gives
            // velocity (-7.5, -12).
            if (ai.State.State != (int)TortureBotEnemy.TORTUREBOT_ENEMY_STATE.FLIP)
            {
                int dir = LADGame.Game.RandomNumber.Next(0, 2) == 0 ? -1 : 1;
                ai.SetXVelocity(dir * 7.5f);
                ai.SetYVelocity(-12f);

                // The flip's start position is stored under one key, replacing any earlier value.
                if (!ai.AIState.ContainsKey("InitialFlipPos"))
                {
                    ai.AIState.Add("InitialFlipPos", ai.Position);
                }
                else
                {
                    ai.AIState["InitialFlipPos"] = ai.Position;
                }

                ai.State.changeState((int)TortureBotEnemy.TORTUREBOT_ENEMY_STATE.FLIP, 0);
            }
        });

        protected AICondition Cond_FlipRandomFlinch = (game, ai) =>
        {
            Random rand = new Random();
            // Next(1000) gives 0 to 999, so the test passes for 201 of 1000 values, about 20% per
            // check, and never while the bot is stunned.
            int randomNumber = rand.Next(1000);
            return (randomNumber <= 200) && ai.State.State != (int)GameUnit.UNIT_STATE.STUNNED;
        };

        protected AICondition Cond_FlipRandom = (game, ai) =>
        {
            Random rand = new Random();
            int randomNumber = rand.Next(1000);
            // This passes for 11 of 1000 values, about 1.1% per check.
            return (randomNumber <= 10);
        };

        protected AICondition Cond_ShouldFlinchTortureBot = (game, ai) =>
        {
            // The bot flinches only after taking damage or a hit, and only if it can flinch, is
            // not hit-stun immune and is not mid-flip.
            if (ai.mReceivedDamage || ai.HitByAttack)
            {
                if (ai.CanFlinch() && !ai.IsHitStunImmune && ai.State.State != (int)TortureBotEnemy.TORTUREBOT_ENEMY_STATE.FLIP)
                {
                    return true;
                }
            }

            return false;
        };

        public TortureBotAI(string name, float reactionTime) : base(name, reactionTime)
        {
            ReactionTime = reactionTime;
        }

        protected override bool load()
        {

            // The bot chases until the player is in range, then attacks until its animation ends.
            // Both the attack and the flip carry a 2-second recoil and the Offensive
            // classification.
            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange), new TimeSpan(0, 0, 0, 2, 0), (int)AISchedule.ActionTypes.Offensive);
            Sched_Attack.AddTask(new AITask(MeleeAttack, Cond_AnimationEnding));

            Sched_Flip = new AISchedule(new AITask(Task_Flip, Cond_AnimationEnding), new TimeSpan(0, 0, 0, 2, 0), (int)AISchedule.ActionTypes.Offensive);

            // A flinch can turn into a flip about 20% of the time it is checked.
            Sched_Flinch.AddSubSchedule(Sched_Flip, Cond_FlipRandomFlinch);


            Sched_Attack.AddSubSchedule(Sched_Flip, Cond_FlipRandom);

            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);

            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule newSchedule = null;

            // The bot is still inside the previous ticket's recoil window and that ticket was not
            // Null-classified. It idles until its reaction time passes, but it can still flinch.
            if (DateTime.Now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != (int)AISchedule.ActionTypes.Null)
            {
                newSchedule = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, (int)AISchedule.ActionTypes.Null);
                newSchedule.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);

                return new AITicket(newSchedule);
            }

            Player player = ai.World.GetPlayer();
            float dist = Vector2.Distance(ai.Position, player.Position);

            Random rand = new Random();

            // No more than four offensive tickets are allowed across the whole AI controller at
            // once.
            if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 4)
            {
                newSchedule = Sched_Attack;
            }

            if (newSchedule != null)
            {
                return new AITicket(newSchedule);
            }
            else
            {
                // This fallback applies whenever the ability is cooling down or the offensive cap
                // is reached.
                newSchedule = Sched_DoNothing;
                return new AITicket(newSchedule);
            }
        }



    }
}
