/*
 * Drives a ranged enemy that closes in horizontally and then vertically, faces the player for a
 * second and fires on frame 5 of its ranged animation. Being hit by the player diverts it to the
 * flinch schedule. RequestSched waits out recoil, and attacks only when the ability is off
 * cooldown and fewer than four offensive tickets are out across the world's AI controller.
 */
using Microsoft.Xna.Framework;
using System;


namespace Life_After_Death_Windows_Client
{
    class MagmaBotAI : EnemyAI
    {
        protected AISchedule Sched_Attack;

        protected AIAction RangedAttack = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            ai.State.changeState((int)MagmaBotEnemy.MAGMABOT_ENEMY_STATE.ATTACK_RANGED, 0);
            // ChangedFrame keeps the shot to the tick frame 5 is entered, so one shot is fired per
            // animation. The ability is given the player directly rather than a list found by
            // range.
            if (ai.CurAnimation.CurFrame == 5 && ai.CurAnimation.ChangedFrame)
            {
                if (ai.Abilities["MagmaBotEnemyRanged"].Use(gameTime, ai, ai.World.GetPlayer(), ai.World))
                {
                    SoundManager.Controller.PlaySound("Radio Hit 01");
                }
            }
        });

        protected AIAction Task_FacePlayer = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            ai.State.changeState((int)GameUnit.UNIT_STATE.IDLE, 0);
            Player player = ai.World.GetPlayer();
            // The direction is the unit vector from the bot to the player, which the attack
            // animation then faces.
            Vector2 v = player.Position - ai.Position;
            v.Normalize();
            ai.Direction = v;
        });
        public MagmaBotAI(string name, int reactionTime)
            : base(name, reactionTime) { }

        protected override bool load()
        {
            Sched_Attack = new AISchedule(new AITask(Task_ChasePlayer, Cond_PlayerIsInRange), new TimeSpan(0, 0, 0, 1, 0), AITicket.Offensive);
            Sched_Attack.AddTask(new AITask(Task_ChasePlayerVertical, Cond_PlayerIsInRangeVertical));
            Sched_Attack.AddTask(new AITask(Task_FacePlayer, Cond_After1Second));
            // Step order is chase, vertical chase, face the player for one second, then fire until
            // the animation ends. A player hit diverts to Sched_Flinch.
            Sched_Attack.AddTask(new AITask(RangedAttack, Cond_AnimationEnding));              
            Sched_Attack.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);
            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule sched = null;
            if(DateTime.Now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                // Unlike the attack schedule's base-class wait, this recoil wait can still be
                // interrupted by a flinch.
                sched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, AITicket.Null);
                sched.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);                
                return new AITicket(sched);
            }

            // The cap counts offensive tickets issued by the shared controller across all enemies.
            // Reaching it, or an ability on cooldown, leaves the bot in Sched_DoNothing.
            if (!ai.ActiveAbility.IsOnCooldown && ai.World.AIController.NumberOffensiveTicketsIssued < 4)
            {
                sched = Sched_Attack;
            }
            if (sched != null)
                return new AITicket(sched);

            sched = Sched_DoNothing;
            return new AITicket(sched);
        }
    }
}
