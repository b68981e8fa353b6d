/*
 * Builds the final boss's AI as a tree of schedules made from the random, timed and flag-based
 * conditions and stand-still actions declared below. RequestSched hands out Sched_Idle, which
 * branches on the enemy's Phase into three phase schedules: melee chop when the player is near,
 * plus random laser or smash; a missile-door sequence; and a mix of chop, that missile sequence
 * and laser. The actions and conditions share state kept on FinalBossEnemy: Phase,
 * LaunchDoorsOpen, MissilesDoneLaunching, LastPhase3Attack and LastTauntTime. The schedules are
 * null until load has built them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    class FinalBossAI : EnemyAI
    {
        protected AISchedule Sched_Idle;
        protected AISchedule Sched_Patrol;
        protected AISchedule Sched_PhaseOne;
        protected AISchedule Sched_PhaseTwo;
        protected AISchedule Sched_PhaseThree;
        protected AISchedule Sched_Chop;
        protected AISchedule Sched_Smash;
        protected AISchedule Sched_Laser;
        protected AISchedule Sched_Taunt;
        protected AISchedule Sched_MissileAttack;

        /// <summary>
        /// Each evaluation draws 0–999, so the 21 values 0–20 give about a 2.1% chance per check.
        /// It also requires the player to be outside the active ability's range.
        /// </summary>
        protected AICondition Cond_DoSmashAttack = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            Random r = new Random();
            int num = r.Next(1000);
            return (num <= 20 && !ai.IsPlayerWithinRange(ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange));
        });

        /// <summary>
        /// Values 0–30 give a 31-in-1000 chance per check, but only while the player is inside the
        /// FinalBossLaser ability's own min/max range.
        /// </summary>
        protected AICondition Cond_DoLaserAttack = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            Random r = new Random();
            int num = r.Next(1000);
            bool useAbility = (num <= 30 && ai.IsPlayerWithinRange(ai.Abilities["FinalBossLaser"].MinRange, ai.Abilities["FinalBossLaser"].MaxRange));
            return useAbility;
        });

        /// <summary>
        /// Same odds and range test as the plain laser check. It also refuses when LastPhase3Attack
        /// is 1, which Task_LaserAttack writes, so phase three cannot pick the laser twice in a
        /// row.
        /// </summary>
        protected AICondition Cond_DoPhase3LaserAttack = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            Random r = new Random();
            int num = r.Next(1000);
            return (num <= 30 && ai.IsPlayerWithinRange(ai.Abilities["FinalBossLaser"].MinRange, ai.Abilities["FinalBossLaser"].MaxRange) && ((FinalBossEnemy)ai).LastPhase3Attack != 1);
        });
        
        /// <summary>
        /// A bare 31-in-1000 roll with no range or phase test.
        /// </summary>
        protected AICondition Cond_DoMissileAttack = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            Random r = new Random();
            int num = r.Next(1000);
            return (num <= 30 );
        });

        /// <summary>
        /// Refuses when LastPhase3Attack is 2, which Task_MissileLaunch writes in phase three, so
        /// missile volleys alternate with lasers.
        /// </summary>
        protected AICondition Cond_DoPhase3MissileAttack = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            Random r = new Random();
            int num = r.Next(1000);
            return (num <= 30 && ((FinalBossEnemy)ai).LastPhase3Attack != 2);
        });

        /// <summary>
        /// Ends the door-opening task once the enemy reports its launch doors open. The actions
        /// here only ever clear that flag, in Task_LaserAttack.
        /// </summary>
        protected AICondition Cond_MissileDoorsOpen = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            return ((FinalBossEnemy)ai).LaunchDoorsOpen;
        });

        protected AICondition Cond_MissilesDoneLaunching = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            return ((FinalBossEnemy)ai).MissilesDoneLaunching;
        });

        /// <summary>
        /// Keeps its timer on the ticket. The first call stamps the start, and calls return true
        /// once more than 1000 ms have passed. For example, a start at 5.0 s gives false at 5.5 s
        /// and true at 5.9 s. That true call resets the stamp to MinValue, so the next use starts a
        /// fresh second.
        /// </summary>
        protected AICondition Cond_OpenIdleEnd = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            if (ai.Ticket.TimerStart == DateTime.MinValue)
            {
                ai.Ticket.TimerStart = DateTime.Now;
            }
            DateTime curTime = DateTime.Now;
            if (curTime.CompareTo(ai.Ticket.TimerStart.Add(new TimeSpan(0, 0, 0, 0, 1000))) > 0)
            {
                ai.Ticket.TimerStart = DateTime.MinValue;
                return true;
            }
            return false;
        });

        /// <summary>
        /// Values 0–5 give 6 chances in 1000 per evaluation.
        /// </summary>
        protected AICondition Cond_DoTaunt = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            Random r = new Random();
            int num = r.Next(1000);
            return (num <= 5);
        });

        /// <summary>
        /// Plays the taunt only after FINALBOSS_TAUNT_INTERVAL seconds have passed since
        /// LastTauntTime, and then only on a 10% roll. LastTauntTime moves only when the sound
        /// plays, so once the interval has passed every tick rolls again until one succeeds.
        /// </summary>
        protected AIAction Task_TauntSound = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            TimeSpan totalGTTime = gameTime.TotalGameTime;
            if (totalGTTime.TotalSeconds - FinalBossEnemy.FINALBOSS_TAUNT_INTERVAL >= ((FinalBossEnemy)ai).LastTauntTime)
            {
                if (LADGame.Game.RandomNumber.NextDouble() <= 0.10f)
                {
                    ((FinalBossEnemy)ai).LastTauntTime = gameTime.TotalGameTime.TotalSeconds;
                    SoundManager.Controller.PlaySound("finalbosstaunt");
                }
            }
        });

        protected AIAction Task_Taunt_SendMessage = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            // Runs every tick until its condition ends it; the unique overload queues the taunt
            // only while it is not already pending or on screen. The boss stands still meanwhile,
            // or the chase's velocity carries it off the line it just reached.
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            // The message is queued only while the running-game state is current. In any other
            // state the tick just keeps the boss still.
            if (LADGame.Game.CurGameState is GameRunningState)
            {
                ((GameRunningState)LADGame.Game.CurGameState).AddStatusMessage("Is that the best you can do?", Color.Red, true);
            }
        });

        /// <summary>
        /// Picks the idle pose that matches the doors, open or closed. It calls changeState only
        /// when the state differs, so the pose is not re-entered every tick.
        /// </summary>
        protected AIAction Task_FinalBossDoNothing = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            if (((FinalBossEnemy)ai).LaunchDoorsOpen && ai.State.State != (int)FinalBossEnemy.FinalBossStates.IDLE_MISSILE_OPEN)
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.IDLE_MISSILE_OPEN, 0);
            else if (!((FinalBossEnemy)ai).LaunchDoorsOpen && ai.State.State != (int)FinalBossEnemy.FinalBossStates.IDLE)
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.IDLE, 0);
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
        });
             
        
        protected AIAction Task_SmashAttack = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            // Unlike chop and laser, this re-enters COOKING on every tick without checking the
            // current state first.
            ai.State.changeState((int)FinalBossEnemy.FinalBossStates.COOKING, 0);                
            // Frame 15 can last several ticks. ChangedFrame limits the hit to the tick the frame
            // was entered, so the smash lands once per play of the animation.
            if (ai.CurAnimation.CurFrame == 15 && ai.CurAnimation.ChangedFrame)
            {
                // Targets come from the active ability's range, not the smash ability's own. A
                // successful use adds a camera shake and a sound.
                if (ai.Abilities["FinalBossSmash"].Use(gameTime, ai, ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange, false, ai.Direction), ai.World))
                {                   
                    LADGame.Game.StartCameraShake(1, 5);
                    SoundManager.Controller.PlaySound("cool sound");                    
                }
            }
        });

        protected AIAction Task_ChopAttack = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            if(ai.State.State != (int)FinalBossEnemy.FinalBossStates.CHOP)
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.CHOP, 0);
            if (ai.CurAnimation.CurFrame == 15 && ai.CurAnimation.ChangedFrame)
            {
                // With no player in range the chop animation still plays but the ability is never
                // used.
                List<GameObject> bodies = ai.World.FindPlayersWithinRange(ai.Position, ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange,false, ai.Direction);
                if (bodies.Count > 0 && ai.Abilities["FinalBossChop"].Use(gameTime, ai, bodies, ai.World))
                {
                    SoundManager.Controller.PlaySound("Creature Footstep 04");
                }
            }
        });

        protected AIAction Task_LaserAttack = new AIAction(delegate(GameTime gameTime, Enemy ai) 
        {
            // The laser is recorded as the last phase-three attack before the target check. A
            // laser that finds no one still blocks Cond_DoPhase3LaserAttack next time.
            if (((FinalBossEnemy)ai).Phase == 3)
            {
                ((FinalBossEnemy)ai).LastPhase3Attack = 1;
            }
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            List<GameObject> bodies = ai.World.FindPlayersWithinRange(ai.Position, ai.Abilities["FinalBossLaser"].MinRange, ai.Abilities["FinalBossLaser"].MaxRange, false, ai.Direction);
            // Returning here leaves the boss stopped but never enters LASER, so the beam animation
            // only starts while a player is in the laser's range.
            if (bodies.Count == 0) { 
                return;
            }
          
            if(ai.State.State != (int)FinalBossEnemy.FinalBossStates.LASER)
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.LASER, 0);
            // On the firing frame the launch-door flag is cleared, then the laser is used on the
            // players found this tick.
            if (ai.CurAnimation.CurFrame == 15 && ai.CurAnimation.ChangedFrame)
            {
                ((FinalBossEnemy)ai).LaunchDoorsOpen = false;
                if (bodies.Count > 0 && ai.Abilities["FinalBossLaser"].Use(gameTime, ai, bodies, ai.World))
                {                    
                    SoundManager.Controller.PlaySound("Laser Cannon");                  
                }
            }
        });

        /// <summary>
        /// Re-enters OPEN_MISSILE_LAUNCH each tick until Cond_MissileDoorsOpen sees LaunchDoorsOpen
        /// set.
        /// </summary>
        protected AIAction Task_MissileOpen = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            ai.State.changeState((int)FinalBossEnemy.FinalBossStates.OPEN_MISSILE_LAUNCH, 0);
        });

        protected AIAction Task_MissileClose = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            ai.State.changeState((int)FinalBossEnemy.FinalBossStates.CLOSE_MISSILE_LAUNCH, 0);
        });

        /// <summary>
        /// Holds the idle pose matching the door flag, used between opening and launching and again
        /// after launching.
        /// </summary>
        protected AIAction Task_MissileOpenIdle = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            if( ((FinalBossEnemy)ai).LaunchDoorsOpen )
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.IDLE_MISSILE_OPEN, 0);
            else
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.IDLE, 0);
        });

        protected AIAction Task_MissileLaunch = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            // Recorded before anything else, so Cond_DoPhase3MissileAttack rejects a second volley
            // until a laser has been fired.
            if (((FinalBossEnemy)ai).Phase == 3)
            {
                ((FinalBossEnemy)ai).LastPhase3Attack = 2;
            }
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
            if(ai.State.State != (int)FinalBossEnemy.FinalBossStates.MISSILE_LAUNCH)
                ai.State.changeState((int)FinalBossEnemy.FinalBossStates.MISSILE_LAUNCH, 0);
            // Fires on the second-to-last frame, and ChangedFrame makes that happen once per
            // animation. The first MissileTarget aims at the player's position at that moment.
            if(ai.CurAnimation.CurFrame == ai.CurAnimation.NumFrames-2 && ai.CurAnimation.ChangedFrame)
            {
                Vector2 target = ai.World.GetPlayer().Position;

                MissileTarget tar = new MissileTarget(target, ai, LADGame.Game, ai.World);

                if (((FinalBossEnemy)ai).Phase == 3)
                {
                    // FIRE TWO MORE MISSILES
                    Rectangle worldbounds = ai.World.WalkableBounds;

                    // The extra targets keep the player's Y and pick X from Left up to Right-1,
                    // because Next's upper bound is exclusive. For example, bounds spanning
                    // 100–900 give X in 100–899, and the result is then clamped to the world.
                    Vector2 target1 = target;
                    target1.X = LADGame.Game.RandomNumber.Next(worldbounds.Left, worldbounds.Right);
                    target1 = ai.World.ClampToWorld(target1);

                    MissileTarget tar1 = new MissileTarget(target1, ai, LADGame.Game, ai.World);

                    Vector2 target2 = target;
                    target2.X = LADGame.Game.RandomNumber.Next(worldbounds.Left, worldbounds.Right);
                    target2 = ai.World.ClampToWorld(target2);


                    MissileTarget tar2 = new MissileTarget(target2, ai, LADGame.Game, ai.World);
                }                
            }            
        });

        protected AIAction Task_Patrol = new AIAction(delegate(GameTime gametime, Enemy ai)
        {
            if (ai.State.State != (int)GameUnit.UNIT_STATE.MOVING)
                ai.State.changeState((int)GameUnit.UNIT_STATE.MOVING, 0);

            // Speed is fixed at 1, so velocity equals the facing direction.
            ai.SetXVelocity(ai.Direction.X * 1); //multiply velocity by speed here
            ai.SetYVelocity(ai.Direction.Y * 1);
            
            Vector2 futurePos = ai.Position + ai.Velocity;
            // The predicted box is placed with its left edge half a width left of the next X and
            // its top one box height below the next Y. That box is what gets checked against the
            // world bounds.
            Rectangle futureBoundingBox = ai.GetBoundingBox();
            futureBoundingBox.X = (int)(futurePos.X - futureBoundingBox.Width/2);
            futureBoundingBox.Y = (int)(futurePos.Y + futureBoundingBox.Height); 

            // Leaving the bounds flips only the horizontal direction. The vertical component is
            // kept as it was.
            if (!ai.World.IsBoundingBoxInWorldBounds(futureBoundingBox))
            {
                Vector2 v = ai.Direction;
                v.X = v.X * -1;
                ai.Direction = v;
            }
        });

        /// <summary>
        /// The three phase checks test for exactly 1, 2 and 3. Any other Phase value matches none
        /// of them, and Sched_Idle keeps doing nothing.
        /// </summary>
        protected AICondition Cond_IsPhaseOne = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            return ((FinalBossEnemy)ai).Phase == 1;
        });

        protected AICondition Cond_IsPhaseTwo = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            return ((FinalBossEnemy)ai).Phase == 2;
        });

        protected AICondition Cond_IsPhaseThree = new AICondition(delegate(Microsoft.Xna.Framework.Game game, Enemy ai)
        {
            return ((FinalBossEnemy)ai).Phase == 3;
        });


        public FinalBossAI(string name, int reactionTime)
            : base(name, reactionTime) { }

        protected override bool load()
        {
            // The TimeSpan argument is the slot RequestSched fills with a ticket's RecoilTime when
            // it builds a wait schedule. Patrol and Idle pass 2 s here.
            Sched_Patrol = new AISchedule(new AITask(Task_Patrol, Cond_NeverSatisfied), new TimeSpan(0, 0, 0, 2, 0), AITicket.Evasive);
            Sched_Idle = new AISchedule(new AITask(Task_DoNothing, Cond_NeverSatisfied), new TimeSpan(0, 0, 0, 2, 0), AITicket.Evasive);

            //Phase One
            Sched_PhaseOne = new AISchedule(new AITask(Task_DoNothing, Cond_NeverSatisfied), new TimeSpan(0, 0, 0, 1, 0), AITicket.Offensive);
            // Chop and Laser each run three steps in order. They chase vertically until the player
            // is level, taunt for one second, then attack until the animation ends.
            Sched_Chop = new AISchedule(new AITask(Task_ChasePlayerVertical, Cond_PlayerIsInRangeVertical), new TimeSpan(0, 0, 0, 1, 0), AITicket.Offensive);
            Sched_Chop.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
            Sched_Chop.AddTask(new AITask(Task_Taunt_SendMessage, Cond_After1Second));
            Sched_Chop.AddTask(new AITask(Task_ChopAttack, Cond_AnimationEnding));
            // Smash has no taunt step and no death sub-schedule, and passes 3 s.
            Sched_Smash = new AISchedule(new AITask(Task_ChasePlayerVertical, Cond_PlayerIsInRangeVertical), new TimeSpan(0, 0, 0, 3, 0), AITicket.Offensive);
            Sched_Smash.AddTask(new AITask(Task_SmashAttack, Cond_AnimationEnding));
            Sched_Laser = new AISchedule(new AITask(Task_ChasePlayerVertical, Cond_PlayerIsInRangeVertical), new TimeSpan(0, 0, 0, 1, 0), AITicket.Offensive);
            Sched_Laser.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
            Sched_Laser.AddTask(new AITask(Task_Taunt_SendMessage, Cond_After1Second));
            Sched_Laser.AddTask(new AITask(Task_LaserAttack, Cond_AnimationEnding));
            Sched_Taunt = new AISchedule(new AITask(Task_TauntSound, Cond_After2Second), new TimeSpan(0, 0, 0, 3, 0), AITicket.Offensive);

            Sched_PhaseOne.AddSubSchedule(Sched_Die, Cond_HealthBelowZero); // if dead, kill yourself
            Sched_PhaseOne.AddSubSchedule(Sched_Chop, Cond_PlayerIsInRange); // if near player, chop him          
            Sched_PhaseOne.AddSubSchedule(Sched_Laser, Cond_DoLaserAttack); // random chance of doing a laze
            Sched_PhaseOne.AddSubSchedule(Sched_Smash, Cond_DoSmashAttack); // random chance of a smash while the player keeps away

            //Phase Two
            Sched_PhaseTwo = new AISchedule(new AITask(Task_FinalBossDoNothing, Cond_After1Second), new TimeSpan(0, 0, 0, 0, 0), AITicket.Offensive);
            Sched_PhaseTwo.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
            Sched_PhaseTwo.AddTask(new AITask(Task_MissileOpen, Cond_MissileDoorsOpen));
            Sched_PhaseTwo.AddTask(new AITask(Task_MissileOpenIdle, Cond_After1Second));
            Sched_PhaseTwo.AddTask(new AITask(Task_MissileLaunch, Cond_AnimationEnding));
            Sched_PhaseTwo.AddTask(new AITask(Task_MissileOpenIdle, Cond_OpenIdleEnd));

            //Phase Three
            Sched_PhaseThree = new AISchedule(new AITask(Task_DoNothing, Cond_After1Second), new TimeSpan(0, 0, 0, 1, 0), AITicket.Offensive);
            Sched_PhaseThree.AddSubSchedule(Sched_Die, Cond_HealthBelowZero); // if dead, kill yourself           
            Sched_PhaseThree.AddSubSchedule(Sched_Chop, Cond_PlayerIsInRange); // if near player, choooooop          
            // Phase three reuses the whole phase-two missile sequence as its missile attack, gated
            // by the alternation check.
            Sched_PhaseThree.AddSubSchedule(Sched_PhaseTwo, Cond_DoPhase3MissileAttack); // random chance of doing an attack            
            Sched_PhaseThree.AddSubSchedule(Sched_Laser, Cond_DoPhase3LaserAttack); // random chance of doing an attack            


            // Sched_Idle is the root handed out by RequestSched. Death is checked here as well as
            // inside each phase schedule.
            Sched_Idle.AddSubSchedule(Sched_Die, Cond_HealthBelowZero); // if dead, kill yourself
            Sched_Idle.AddSubSchedule(Sched_PhaseOne, Cond_IsPhaseOne); // If Phase 1
            Sched_Idle.AddSubSchedule(Sched_PhaseTwo, Cond_IsPhaseTwo); // If Phase 2
            Sched_Idle.AddSubSchedule(Sched_PhaseThree, Cond_IsPhaseThree); // If Phase 3

            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule sched = null;
            // A non-Null ticket that ended less than its RecoilTime ago gets a wait schedule
            // first. For example, a ticket that ended at 10.0 s with 1 s recoil, requested at 10.4
            // s, gets the wait. That wait is classified Null, so the next request skips this
            // branch.
            if (DateTime.Now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                sched = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime), prevTicket.RecoilTime, AITicket.Null);
                return new AITicket(sched);
            }
            sched = Sched_Idle;

            // Sched_Idle is null only if load has not run, and then the boss falls back to
            // Sched_DoNothing.
            if (sched != null)
                return new AITicket(sched);

            sched = Sched_DoNothing;
            return new AITicket(sched);
        }
    }
}
