using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using SpriteSheetRuntime;

using Life_After_Death_Windows_Client;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Dropship enemy whose patrol schedule branches into sub-schedules: fly back on screen when
    /// off it, drop an enemy when allowed, and fly away once its lifetime has expired.
    /// </summary>
    class DropshipAI : EnemyAI
    {
        /* Primary task schedules -> Patrol & DropEnemy */
        protected AISchedule Sched_Patrol;
        protected AISchedule Sched_Drop;

        /* Go offscreen once the lifetime of the dropship has expired. */
        protected AISchedule Sched_FlyAway;

        /* Flies back onto the screen while the dropship
         * is not fully on it.
         */
        protected AISchedule Sched_FlyOnScreen;

        /* This task schedule is executed while moving towards a drop spot.
         * Consists of Task_MoveIntoDropRange.
         */
        protected AIAction Task_MoveIntoDropRange = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            // The pre-drop position and direction are captured only on the first tick of this
            // task, so later ticks cannot overwrite them with positions already partway down.
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE, 0);

                // Entries from an earlier drop are removed first because Dictionary.Add throws on
                // a duplicate key.
                ai.AIState.Remove("PreDropPos");
                ai.AIState.Remove("PreDropDirection");

                ai.AIState.Add("PreDropPos", ai.Position);
                ai.AIState.Add("PreDropDirection", ai.Direction);

                // NoClip lets the ship descend through terrain on its way to the drop height.
                ai.NoClip = true;
            }

            // Velocity is reapplied every tick, giving a steady 1 unit per tick downward with no
            // sideways drift.
            ai.SetXVelocity(0.0f);
            ai.SetYVelocity(1.0f);
        });

        /* This task schedule executes after enemy has been dropped.
         * Consists of Task_ResumePatrol.
         */
        protected AIAction Task_ResumePatrol = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            // Restores the heading saved by Task_MoveIntoDropRange, so the patrol continues the
            // way it was going before the drop.
            Vector2 direction = (Vector2)ai.AIState["PreDropDirection"];
            ai.Direction = direction;

            // The drop time is stamped here, after the ship has climbed back, so the cooldown in
            // Cond_CanDrop counts from the end of a drop rather than its start.
            DateTime startTime = DateTime.Now;
            if (ai.AIState.ContainsKey("LastDropTime"))
            {
                ai.AIState["LastDropTime"] = startTime;
            }
            else
            {
                ai.AIState.Add("LastDropTime", startTime);
            }
        });

        /* This task schedule is executed after a wave has been dropped, and before
         * resuming patrol.  Consists of Task_MoveOutOfDropRange.
         */
        protected AIAction Task_MoveOutOfDropRange = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            // Upward velocity is set only on entry; it stays in effect until Cond_AtPreDropPos
            // zeroes it.
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE, 0);
                ai.NoClip = true;

                ai.SetXVelocity(0.0f);
                ai.SetYVelocity(-1.0f);
            }
        });

        /* React condition for when DropshipAI has moved back into collect position
         * and is ready to resume patrolling.  Occurs when the enemy has finished dropping
         * enemies, and has returned into place above ground.
         */
        protected AICondition Cond_AtPreDropPos = new AICondition(delegate(Game game, Enemy ai)
        {
            // Screen Y grows downward, so reaching a Y at or above the saved one means the climb
            // back is complete. Clipping and velocity are reset here because the move task never
            // stops itself.
            Vector2 prevPos = (Vector2)ai.AIState["PreDropPos"];
            if (ai.Position.Y <= prevPos.Y)
            {
                ai.NoClip = false;
                ai.SetXVelocity(0.0f);
                ai.SetYVelocity(0.0f);
                return true;
            }

            return false;
        });

        /* React condition for determining whether the DropshipAI
         * is able to Drop an Enemy.
         * Valid when:
         *     --> no enemies have been dropped within the last 5 seconds
         *     --> random variable <= 50 (on a range [0,999], so ~5% chance)
         */
        protected AICondition Cond_CanDrop = new AICondition(delegate(Game game, Enemy ai)
        {
            // dropOnCooldown is true while the cooldown is still running, that is, less than 5 seconds
            // after LastDropTime. If no drop has happened yet there is no cooldown.
            bool dropOnCooldown = false;
            if (ai.AIState.ContainsKey("LastDropTime"))
            {
                DateTime lastDropTime = (DateTime)ai.AIState["LastDropTime"];

                // If its been less than 5 seconds since the last drop.
                if (DateTime.Now.CompareTo(lastDropTime.Add(new TimeSpan(0, 0, 0, 0, 5 * 1000))) < 0)
                {
                    dropOnCooldown = true;
                }
            }

            if (dropOnCooldown)
            {
                return false;
            }

            // Next(1000) gives 0..999, and the check passes for 0..50, which is 51 values, about
            // 5.1% per evaluation. A new Random is created on each call and is seeded from the
            // clock, so calls close together can produce the same value.
            Random randGen = new Random();
            int rand = randGen.Next(1000);
            if (rand <= 50)
            {
                return true;
            }

            return false;
        });

        /* Task that stops movement and makes the enemy assume
         * a still idle state.
         */
        protected AIAction Task_StopMoving = new AIAction(delegate(GameTime gametime, Enemy ai)
        {
            if (ai.State.State == GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_IDLE, 0);
            }
            ai.SetXVelocity(0.0f);
            ai.SetYVelocity(0.0f);
        });

        /* Condition that is satisfied when the enemy is hovering over a place where
         * an enemy can be dropped safely (when within 50px above a walkable tile).
         */
        protected AICondition Cond_InDropRange = new AICondition(delegate(Game game, Enemy ai)
        {
            World world = ai.World;
            // Distance is measured straight down from the ship's X to the nearest walkable Y. A
            // positive value means the floor is below the ship.
            int floorY = world.FindNearestWalkableY((int)ai.Position.X, (int)ai.Position.Y);
            int distToFloor = (int)(floorY - ai.Position.Y);
            const int MAX_DISTANCE = 50;

            // Zero or negative distances also pass this check, so a ship at or below floor level
            // counts as in range.
            if (distToFloor > MAX_DISTANCE)
                return false;

            // Stopping here keeps the ship from sinking further after the condition is met,
            // because the move task sets the Y velocity back to 1 on every tick.
            ai.SetXVelocity(0.0f);
            ai.SetYVelocity(0.0f);
            return true;
        });

        /* Task that is executed when the ai is finished moving to a valid drop location.
         * Responsible for dropping a friendly ai of a random type.
         */
        protected AIAction Task_DropEnemy = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            if (ai.State.State != (int)DropshipEnemy.DROPSHIP_STATE.DROP)
            {
                ai.State.changeState((int)DropshipEnemy.DROPSHIP_STATE.DROP, 0);
            }

            ai.SetXVelocity(0.0f);
            ai.SetYVelocity(0.0f);

            /* On 'Drop' frames, spawn the enemy. */
            if (ai.CurAnimation.CurFrame >= (ai.CurAnimation.NumFrames - 2) &&
                !ai.AIState.ContainsKey("EnemyDropped"))
            {
                ai.AIState.Add("EnemyDropped", true);

                /* Spawn an enemy of random AI type. */
                EnemyWaveController wc = ai.World.WaveController;
                // The spawn point is 175 px below the ship, clamped to 20 px above the viewport
                // bottom. For example, a ship at Y 500 with a viewport bottom of 600 gives
                // min(675, 580) = 580.
                Vector2 spawnLoc = new Vector2(ai.Position.X, Math.Min(ai.Position.Y + 175.0f, 
                                                                        ai.World.Viewport.Bottom - 20));
                /* Randomly choose one of two different enemy types to drop. */
                string type = "";
                Random randGen = new Random();
                // Next(100) gives 0..99, and values 0..25 are 26 of them, so about 26% of drops
                // are Ranged and 74% are Melee.
                int rand = randGen.Next(100);
                if (rand <= 25)
                {
                    type = "Ranged";
                }
                else
                {
                    type = "Melee";
                }

                wc.spawnEnemy(type, spawnLoc);

                // The dig effect and sound play at the spawn point so the enemy appears to emerge
                // from the ground.
                SpriteSheet sheet = LADGame.Game.Content.Load<SpriteSheet>(@"Sprites\Effects\Sand Dig\sand_dig");
                Animation anim = new Animation("SandDig",
                                               sheet,
                                               LADGame.Game.SpriteBatch,
                                               0,
                                               12,
                                               24,
                                               0.75f,
                                               true);
                anim.FrameOrigin = new Vector2(0.5f, 0.72f);
                AnimatedEffect effect = new AnimatedEffect(ai.LADGame,
                                                           ai.World,
                                                           anim,
                                                           spawnLoc,
                                                           new Vector2(1.0f, 0.0f),
                                                           AnimatedEffect.AnimatedEffectType.AnimatedSprite,
                                                           0.5f);
                ai.World.AddGameObject(effect);

                SoundManager.Controller.PlaySound("household_metal_door");
            }
        });

        /* Task that is executed after enemy has been dropped.
         * Just a signaling mechanism to tell the DropshipAI
         * to resume its route.
         */
        protected AIAction Task_DropEnemyFinish = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            // Clearing the flag here allows the next drop cycle to spawn again.
            ai.AIState.Remove("EnemyDropped");
            if (ai.State.State != (int)DropshipEnemy.DROPSHIP_STATE.DROP_CLOSEDOORS)
            {
                ai.State.changeState((int)DropshipEnemy.DROPSHIP_STATE.DROP_CLOSEDOORS, 0);
            }
        });

        /* Task that makes the ai resume its horizontal moving patrol, turning
         * around before it leaves the world bounds.
         */
        protected AIAction Task_Patrol = new AIAction(delegate(GameTime gametime, Enemy ai)
        {
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE, 0);
            }
            // Clipping is re-enabled because the fly-on-screen and drop tasks may have left NoClip
            // set to true.
            ai.NoClip = false;

            /* Normalize patrol direction to horizontal. */
            if (ai.Direction.X < 0.0f)
            {
                ai.Direction = new Vector2(-1.0f, 0.0f);
            }
            else
            {
                ai.Direction = new Vector2(1.0f, 0.0f);
            }

            // Direction is horizontal after the normalisation above, so the Y velocity always ends
            // up 0.
            ai.SetXVelocity(ai.Direction.X * ai.mMoveSpeed);
            ai.SetYVelocity(ai.Direction.Y * ai.mMoveSpeed);

            /* Turn around if going to hit an edge. */
            Vector2 newXPos = ai.Position + ai.Velocity;
            // The next-tick box is tested against the world bounds. If it would leave them, the
            // ship reverses before moving; the velocity already set this tick keeps its old sign
            // until the next tick.
            Rectangle futureBox = ai.GetBoundingBox();
            futureBox.X = (int)(newXPos.X - futureBox.Width / 2);
            futureBox.Y = (int)(newXPos.Y - futureBox.Height);

            if (!ai.World.IsBoundingBoxInWorldBounds(futureBox))
            {
                Vector2 newDir = ai.Direction;
                newDir.X *= -1.0f;
                ai.Direction = newDir;
            }
        });

        protected AICondition Cond_FlyAway = new AICondition(delegate(Game game, Enemy ai)
        {
            return (ai.LifetimeExpired);
        });

        /* React condition which is true if the AI is fully on the screen. */
        protected AICondition Cond_IsFullyOnScreen = new AICondition(delegate(Game game, Enemy ai)
        {
            return (ai.World.IsBoundingBoxInWorldBounds(ai.GetBoundingBox()));
        });

        /* React condition which is true if the AI is off the screen. */
        protected AICondition Cond_IsOffScreen = new AICondition(delegate(Game game, Enemy ai)
        {
            return (!ai.World.IsBoundingBoxInWorldBounds(ai.GetBoundingBox()));
        });

        /* Task that makes the ai fly back onscreen if not fully there. */
        protected AIAction Task_FlyOnScreen = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE, 0);
            }
            ai.NoClip = true;
            // The ship heads right when its X is left of the viewport and left otherwise, which
            // covers a ship hanging off the right edge.
            ai.Direction = new Vector2(ai.Position.X < ai.World.Viewport.Left ? 1 : -1, 0.0f);

            ai.SetXVelocity(ai.Direction.X * ai.mMoveSpeed);
            ai.SetYVelocity(ai.Direction.Y * ai.mMoveSpeed);
        });

        /* Task that is executed when dropship has overstayed its welcome time and must
         * exit the level.  Makes the ship keep flying horizontally in its current direction
         * until it no longer intersects the world bounds.  Once it doesn't,
         * the ship will be destroyed.
         */
        protected AIAction Task_FlyAway = new AIAction(delegate(GameTime gameTime, Enemy ai)
        {
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE, 0);
            }
            ai.NoClip = true;

            /* Normalize patrol direction to horizontal. */
            if (ai.Direction.X < 0.0f)
            {
                ai.Direction = new Vector2(-1.0f, 0.0f);
            }
            else
            {
                ai.Direction = new Vector2(1.0f, 0.0f);
            }

            ai.SetXVelocity(ai.Direction.X * ai.mMoveSpeed);
            ai.SetYVelocity(ai.Direction.Y * ai.mMoveSpeed);

            // The ship is removed only once its box no longer touches the world bounds at all, so
            // it disappears fully off screen.
            if (!ai.World.DoesBoundingBoxIntersectWorldBounds(ai.GetBoundingBox()))
            {
                ai.Die();
            }
        });

        public DropshipAI(string name, int reactionTime)
            :base(name, reactionTime)
        {
        }

        protected override bool load()
        {
            /* Setup the subschedules that the two primary schedules use. */
            /* Simply patrols like other enemies until one of the 
             * subschedules becomes executable.
             */
            Sched_Patrol = new AISchedule(new AITask(Task_Patrol, Cond_NeverSatisfied), new TimeSpan(0, 0, 0, 2, 0), AITicket.Evasive); /* 2 seconds */

            Sched_Patrol = new AISchedule(new AITask(Task_Patrol, Cond_NeverSatisfied), new TimeSpan(0, 0, 0, 2, 0), AITicket.Evasive); /* 2 seconds */
            /* Setup the drop ai schedule */
            Sched_Drop = new AISchedule(new AITask(Task_DoNothing, Cond_After2Second), new TimeSpan(0, 0, 0, 2, 0), AITicket.Offensive); /* 2 seconds */

            // The drop sequence: wait, descend into range, play the drop animation, pause, finish,
            // climb back to the saved height, then resume patrol. The climb relies on PreDropPos,
            // which the descend step saves.
            Sched_Drop.AddTask(new AITask(Task_MoveIntoDropRange, Cond_InDropRange)); /* Basically done after reaching Cond_InDropRange */

            Sched_Drop.AddTask(new AITask(Task_DropEnemy, Cond_After2Second));

            Sched_Drop.AddTask(new AITask(Task_Dummy, Cond_After1Second));

            Sched_Drop.AddTask(new AITask(Task_DropEnemyFinish, Cond_After2Second));

            Sched_Drop.AddTask(new AITask(Task_MoveOutOfDropRange, Cond_AtPreDropPos)); /* Move out of drop range task */

            Sched_Drop.AddTask(new AITask(Task_ResumePatrol, Cond_After1Second)); /* Waits a little moving, before checks if needs to drop */

            /* Setup the fly away ai schedule */
            Sched_FlyAway = new AISchedule(new AITask(Task_FlyAway, Cond_NeverSatisfied), new TimeSpan(0, 0, 0, 0, 0), AITicket.Evasive); /* no delay */

            /* Setup the fly on screen ai schedule */
            Sched_FlyOnScreen = new AISchedule(new AITask(Task_FlyOnScreen, Cond_IsFullyOnScreen), new TimeSpan(0, 0, 0, 0, 0), AITicket.Evasive); /* no delay */

            // Sub-schedules are added in the order death, off-screen, drop, fly-away. How that
            // order is weighed when more than one condition holds depends on AISchedule.
            Sched_Patrol.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
            Sched_Drop.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
            Sched_Patrol.AddSubSchedule(Sched_FlyOnScreen, Cond_IsOffScreen);
            Sched_Patrol.AddSubSchedule(Sched_Drop, Cond_CanDrop);
            Sched_Patrol.AddSubSchedule(Sched_FlyAway, Cond_FlyAway);

            return true;
        }

        public override AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai)
        {
            AISchedule retSched = null;
            DateTime now = DateTime.Now;
            // During the recoil window after a non-timid ticket, a timid wait schedule that can
            // flinch when hit is returned instead of the patrol. Because that schedule is itself
            // timid, the next request always goes back to patrolling.
            if (now.CompareTo(prevTicket.Ended.Add(prevTicket.RecoilTime)) < 0 && prevTicket.Classification != AITicket.Null)
            {
                /* execute a react schedule */
                retSched = new AISchedule(new AITask(Task_DoNothing,
                                                     Cond_AfterReactionTime),
                                          prevTicket.RecoilTime,
                                          AITicket.Null);
                retSched.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);
                return new AITicket(retSched);
            }

            /* pick a primary schedule based on what has happened, and where they are */
            retSched = Sched_Patrol;
            if (retSched != null)
                return new AITicket(retSched);
            retSched = Sched_DoNothing;

            return new AITicket(retSched);
        }
    }
}
