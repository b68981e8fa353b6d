/*
 * Provides the base for enemy behaviour, built from schedules of tasks and conditions. Each
 * AIAction delegate drives an Enemy for one step by setting its state, direction and velocity, and
 * each AICondition delegate reports whether a step is finished or a branch should be taken.
 * initSharedSchedules links these into flee, circle, flinch, stunned, die and do-nothing
 * schedules, whose sub-schedules are guarded by conditions. A derived class adds its own
 * behaviours in load and answers RequestSched with tickets. The timed conditions keep their start
 * time on the enemy's ticket, so they all share that one field.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// This is the base class for all enemy AI
    /// </summary>
    public abstract class EnemyAI
    {
        #region Members
        /// <summary>
        /// Held within 0 to 1 by the ReactionTime setter.
        /// </summary>
        private float mReactionTime;
        /// <summary>
        /// These schedules are created per instance in initSharedSchedules before load runs, so a
        /// derived class can attach them as sub-schedules.
        /// </summary>
        protected AISchedule Sched_Flee;
        protected AISchedule Sched_CirclePlayer;
        protected AISchedule Sched_Flinch;
        protected AISchedule Sched_Damaged;
        protected AISchedule Sched_Stunned;
        protected AISchedule Sched_Die;
        protected AISchedule Sched_DoNothing;

        private bool mScheduleInitialized = false;
        #endregion

        #region Abstract Methods
        /// <summary>
        /// The function called by the AIManager to request dealing with this enemy.
        /// If the enemy returns true, it will be dealt with by the AIManager
        /// </summary>
        /// <param name="gameTime">the gametime object</param>
        /// <param name="prevTicket">the result of the AIManager's last schedule. If this is the first call to this method the ticket will be null</param>
        /// <param name="ai">the enemy that is being managed that issued this request</param>
        /// <returns>the schedule ticket to request handling of this enemy</returns>
        public abstract AITicket RequestSched(GameTime gameTime, AITicket prevTicket, Enemy ai);


        /// <summary>
        /// This function will load all behaviors for the current AI
        /// </summary>
        protected abstract bool load();
        #endregion

        #region Properties
        public float ReactionTime
        {
            get { return mReactionTime; }
            // For example, 1.5 becomes 1 and -0.2 becomes 0. NaN fails both comparisons and is
            // stored unchanged.
            protected set
            {
                // Clamped to the range 0 to 1.
                mReactionTime = value;
                if (mReactionTime < 0)
                {
                    mReactionTime = 0;
                }
                else if (ReactionTime > 1)
                {
                    mReactionTime = 1;
                }
            }
        }

        /// <summary>
        /// Used as the key passed to AIController.GetReactionTime in Cond_AfterReactionTime.
        /// </summary>
        public string Name { get; private set; }
        #endregion

        #region Public Functions
        /// <summary>
        /// Constructor for the EnemyAI class. This will initialize the EnemyAI to the given values
        /// and load the AI's unique behavior
        /// </summary>
        /// <param name="identifier">the unique name of the AI</param>
        /// <param name="reactionTime">The amount of time it takes for an enemy to reach from one flag to the next.
        /// This value should be between 0 and 1</param>
        public EnemyAI(String identifier, float reactionTime)
        {
            Name = identifier;
            ReactionTime = reactionTime;

            // Field initializers run before this body, so every task and condition exists when the
            // shared schedules are built, and those schedules exist before load. load runs before
            // the derived constructor's body, so it can rely only on derived field initializers,
            // and its return value is ignored.
            initSharedSchedules();

            load();
        }
        #endregion


        #region Tasks
        /// <summary>
        /// The state change is guarded so it happens only on entering the move state, not on every
        /// step. Velocity is the unit direction times the chase speed: an offset of (30, 40)
        /// normalizes to (0.6, 0.8).
        /// </summary>
        protected AIAction Task_ChasePlayer = new AIAction((gameTime, ai) => {
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE);
            }

            Player player = ai.World.GetPlayer();
            Vector2 direction = player.Position - ai.Position;
            // Normalizing a zero vector gives NaN components, so an enemy sitting exactly on the
            // player's position keeps its previous direction.
            if (direction != Vector2.Zero)
            {
                direction.Normalize();
                ai.Direction = direction;
            }

            ai.SetXVelocity(ai.Direction.X * ai.mChaseSpeed);
            ai.SetYVelocity(ai.Direction.Y * ai.mChaseSpeed);
        });

        
        /// <summary>
        /// Lines up with the player vertically only, aiming the projectile spawn point at the
        /// centre of the player's bounding box.
        /// </summary>
        protected AIAction Task_ChasePlayerVertical = new AIAction((gameTime, ai) => {
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE);
            }

            Player player = ai.World.GetPlayer();
            Vector2 enemPos = ai.GetProjectileSpawnPos();
            // get how far off the ai is on the Y-axis
            float dirY = player.GetBoundingBox().Center.Y - enemPos.Y;

            // don't move on the X-axis
            ai.SetXVelocity(0);

            // head towards the player on the Y-axis
            if (dirY > 0)
            {
                ai.SetYVelocity(ai.mChaseSpeed);
            }
            else
            {
                ai.SetYVelocity(-ai.mChaseSpeed);
            }
           
        });

        /// <summary>
        /// Stops the enemy and may make it immune to hit stun; otherwise it puts the enemy into hit
        /// stun.
        /// </summary>
        protected AIAction Task_Flinch = new AIAction((gameTime, ai) => {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            if (!ai.IsHitStunImmune && ai.CanBeHitStunImmune)
            {

                // Next(100) returns 0 to 99, and <= 5 accepts six of those values, about a 6%
                // chance per call while the enemy can become immune. Gaining immunity also zeroes
                // LastHitStun.
                Random ran = new Random();
                int hitImmune = ran.Next(100);

                if (hitImmune <= 5)
                {
                    ai.IsHitStunImmune = true;
                    ai.LastHitStun = 0.0d;
                }
            }
            // Fresh damage re-enters hit stun even when already in it, restarting the animation so
            // Cond_AnimationEnding measures from the newest hit. An immunity rolled just above
            // prevents the flinch in the same step.
            if(ai.State.State != GameObject.GO_STATE_HITSTUN || ai.mReceivedDamage)
            {
                if (ai.CanFlinch() && !ai.IsHitStunImmune)
                {
                    ai.State.changeState(GameObject.GO_STATE_HITSTUN);

                    ai.CurAnimation.Reset();
                    ai.CurAnimation.Start();
                }
            }
        });

        protected AIAction Task_Stunned = new AIAction((gameTime, ai) => {
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            // New damage re-enters the stunned state even if the enemy is already stunned.
            if (ai.State.State != GameObject.GO_STATE_STUNNED || ai.mReceivedDamage)
            {
                ai.State.changeState(GameObject.GO_STATE_STUNNED);
            }
        });

        protected AIAction Task_Die = new AIAction((gameTime, ai) => {
            // Sched_Die never completes, so this task runs every step; the state guard makes
            // invulnerability, the sound and Die happen only once.
            if (ai.State.State != GameObject.GO_STATE_DIE)
            {
                ai.State.changeState(GameObject.GO_STATE_DIE);
                ai.Invulnerable = true;
                SoundManager.Controller.PlaySound("see ya");
                ai.Die();
            }

            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
        });

        protected AIAction Task_DoNothing = new AIAction((gameTime, ai) => {
            if (ai.State.State != GameObject.GO_STATE_IDLE)
            {
                ai.State.changeState(GameObject.GO_STATE_IDLE);
            }
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);
        });

        /// <summary>
        /// Leaves the enemy unchanged; a schedule using it is driven only by its condition.
        /// </summary>
        protected AIAction Task_Dummy = new AIAction((gameTime, ai) => {
            return;
        });

        protected AIAction Task_FleePlayer = new AIAction((gameTime, ai) => {
            if (ai.State.State != GameObject.GO_STATE_MOVE)
            {
                ai.State.changeState(GameObject.GO_STATE_MOVE);
            }

            Player player = ai.World.GetPlayer();
            // For example, with the player at (10, 0) and the enemy at (0, 0), the direction
            // normalizes to (1, 0), so the enemy faces (-1, 0) and moves at -mFleeSpeed on X.
            Vector2 direction = player.Position - ai.Position;
            if (direction != Vector2.Zero)
            {
                direction.Normalize();

                // direction that is moving away from the player
                ai.Direction = (-1 * direction);
            }

            ai.SetXVelocity(ai.Direction.X * ai.mFleeSpeed);
            ai.SetYVelocity(ai.Direction.Y * ai.mFleeSpeed);
        });

        /// <summary>
        /// Unlike the other tasks, this one changes to idle on every call without checking the
        /// current state. An enemy on the player's exact position keeps its old direction.
        /// </summary>
        protected AIAction Task_FacePlayer = new AIAction((gameTime, ai) => {
            // stop the enemy in place
            ai.SetXVelocity(0);
            ai.SetYVelocity(0);

            // set the enemy to idle
            ai.State.changeState(GameObject.GO_STATE_IDLE);

            Player player = ai.World.GetPlayer();
            Vector2 direction = player.Position - ai.Position;
            if (direction != Vector2.Zero)
            {
                direction.Normalize();
                ai.Direction = direction;
            }
        });
        #endregion

        #region Conditions
        protected AICondition Cond_After1Second = new AICondition((game, ai) => {
            // DateTime.MinValue marks "no timer running". The first call starts the wall-clock
            // timer, independent of GameTime, on the ticket.
            if (ai.Ticket.TimerStart == DateTime.MinValue)
            {
                ai.Ticket.TimerStart = System.DateTime.Now;
            }
            DateTime currentTime = System.DateTime.Now;
            // The comparison is strict, so exactly 1000 ms does not pass. Resetting TimerStart on
            // success makes the next call start a new timer; any other timed condition on the same
            // ticket shares this field.
            if (currentTime.CompareTo(ai.Ticket.TimerStart.Add(new System.TimeSpan(0, 0, 0, 0, 1000))) > 0)
            {
                ai.Ticket.TimerStart = DateTime.MinValue;
                return true;
            }
            return false;
        });

        /// <summary>
        /// The same ticket-timer pattern as Cond_After1Second, with a 200 ms span.
        /// </summary>
        protected AICondition Cond_After200Milliseconds = new AICondition((game, ai) => {
            if (ai.Ticket.TimerStart == DateTime.MinValue)
            {
                ai.Ticket.TimerStart = System.DateTime.Now;
            }
            DateTime currentTime = System.DateTime.Now;
            if (currentTime.CompareTo(ai.Ticket.TimerStart.Add(new System.TimeSpan(0, 0, 0, 0, 200))) > 0)
            {
                ai.Ticket.TimerStart = DateTime.MinValue;
                return true;
            }
            return false;
        });

        /// <summary>
        /// The same ticket-timer pattern with a 2000 ms span; Sched_Flee uses it to end fleeing.
        /// </summary>
        protected AICondition Cond_After2Second = new AICondition((game, ai) => {
            if (ai.Ticket.TimerStart == DateTime.MinValue)
            {
                ai.Ticket.TimerStart = System.DateTime.Now;
            }
            DateTime currentTime = System.DateTime.Now;
            if (currentTime.CompareTo(ai.Ticket.TimerStart.Add(new System.TimeSpan(0, 0, 0, 0, 2000))) > 0)
            {
                ai.Ticket.TimerStart = DateTime.MinValue;
                return true;
            }
            return false;
        });

        /// <summary>
        /// The same ticket-timer pattern with a 2200 ms span.
        /// </summary>
        protected AICondition Cond_After2_2Second = new AICondition((game, ai) => {
            if (ai.Ticket.TimerStart == DateTime.MinValue)
            {
                ai.Ticket.TimerStart = System.DateTime.Now;
            }
            DateTime currentTime = System.DateTime.Now;
            if (currentTime.CompareTo(ai.Ticket.TimerStart.Add(new System.TimeSpan(0, 0, 0, 0, 2200))) > 0)
            {
                ai.Ticket.TimerStart = DateTime.MinValue;
                return true;
            }
            return false;
        });

        protected AICondition Cond_AfterReactionTime = new AICondition((game, ai) => {
            float rt = ai.World.AIController.GetReactionTime(ai.Name);

            DateTime currentTime = System.DateTime.Now;
            // True once wall-clock time passes the ticket's Started time plus its RecoilTime; this
            // ends Sched_DoNothing.
            if (currentTime.CompareTo(ai.Ticket.Started.Add(ai.Ticket.RecoilTime)) > 0)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_PlayerIsInRange = new AICondition((game, ai) => {
            Player player = ai.World.GetPlayer();
            // The range bounds come from the enemy's active ability, so the result changes when
            // ActiveAbility changes.
            if (ai.IsPlayerWithinRange(ai.ActiveAbility.MinRange, ai.ActiveAbility.MaxRange) )
                return true;
            return false;
        });

        protected AICondition Cond_NotFacingPlayer = new AICondition((game, ai) => {
            Player player = ai.World.GetPlayer();
            // A negative product means the facing X points away from the player. For example,
            // Direction.X = 1 with the player 5 units to the left gives -5, so the result is true.
            // A zero X offset gives false.
            if (ai.Direction.X * (player.Position.X - ai.Position.X) < 0)
                return true;
            return false;
        });

        protected AICondition Cond_PlayerIsInRangeVertical = new AICondition((game, ai) => {
            Player player = ai.World.GetPlayer();
            Rectangle playerBounds = player.GetBoundingBox();
            Vector2 enemyPos = ai.GetProjectileSpawnPos();

            // Both bounds are inclusive, measured from the projectile spawn point rather than the
            // enemy position.
            if (playerBounds.Top <= enemyPos.Y && enemyPos.Y <= playerBounds.Bottom)
                return true;
            return false;
        });

        protected AICondition Cond_PlayerIsHalfChaseDistance = new AICondition((game, ai) =>
        {
            Player player = ai.World.GetPlayer();
            // For example, a chase distance of 200 is satisfied within 100 units of the player.
            if (Vector2.Distance(player.Position, ai.Position) <= ai.mChaseDistance/2)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_PlayerInChaseDistance = new AICondition((game, ai) =>
        {
            Player player = ai.World.GetPlayer();
            if (Vector2.Distance(player.Position, ai.Position) <= ai.mChaseDistance)
            {
                return true;
            }
            return false;
        });


        protected AICondition Cond_AnimationEnding = new AICondition((game, ai) => {
            // Frames are zero-based, so the last frame has index NumFrames - 1; Sched_Flinch ends
            // there.
            if (ai.CurAnimation.CurFrame == ai.CurAnimation.NumFrames - 1)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_HitByPlayer = new AICondition((game, ai) =>
        {
            // True if either damage flag is set, with no check of flinch ability;
            // Sched_CirclePlayer uses it.
            if (ai.mReceivedDamage || ai.HitByAttack)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_ShouldFlinch = new AICondition((game, ai) =>
        {
            // Mirrors the gate in Task_Flinch, so Sched_DoNothing and Sched_Flee switch to
            // Sched_Flinch only when the flinch would actually happen.
            if (ai.mReceivedDamage || ai.HitByAttack)
            {
                if (ai.CanFlinch() && !ai.IsHitStunImmune)
                {
                    return true;
                }
            }
            return false;
        });

        protected AICondition Cond_IsFlinching = new AICondition((game, ai) =>
        {
            if (ai.State.State == GameObject.GO_STATE_HITSTUN)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_NotFlinching = new AICondition((game, ai) =>
        {
           // Complements Cond_IsFlinching and is true in every state except hit stun.
           if (ai.State.State != GameObject.GO_STATE_HITSTUN)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_IsStunned = new AICondition((game, ai) =>
        {
            if (ai.State.State == GameObject.GO_STATE_STUNNED)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_NotStunned = new AICondition((game, ai) =>
        {
            // Ends Sched_Stunned as soon as the state has moved away from stunned.
            if (ai.State.State != GameObject.GO_STATE_STUNNED)
            {
                return true;
            }
            return false;
        });

        protected AICondition Cond_HealthBelowZero = new AICondition((game, ai) =>
        {
            // Zero health counts as dead here, so the check is health at or below zero.
            if (ai.Health <= 0)
                return true;
            else return false;
        });

        protected AICondition Cond_NeverSatisfied = new AICondition((game, ai) =>
        {
            // Keeps Sched_Die from ever completing, which makes dying a terminal schedule.
            return false;
        });

        protected AICondition Cond_RandomAttack = new AICondition((game, ai) =>
        {
            Random ran = new Random();
            // Next(1000) returns 0 to 999, and <= 50 accepts 51 of them, a 5.1% chance on each
            // evaluation.
            int number = ran.Next(1000);

            if (number <= 50)
            {
                return true;
            }
            return false;
        });
        #endregion

        #region Private Functions
        private void initSharedSchedules()
        {
            if (!mScheduleInitialized)
            {
                // The construction order matters: AddSubSchedule receives existing schedule
                // objects, so Die is built before Stunned, and both before Flinch, before the
                // schedules that branch into them.
                Sched_Die = new AISchedule(new AITask(Task_Die, Cond_NeverSatisfied),
                   new System.TimeSpan(0, 0, 0, 0, 0), AITicket.Involuntary);

                // the enemy is stunned, do nothing until the stun ends
                Sched_Stunned = new AISchedule(new AITask(Task_Stunned, Cond_NotStunned),
                    new System.TimeSpan(0, 0, 0, 0, 0), AITicket.Involuntary);
                // Health can reach zero while stunned, so the stun can hand over to dying.
                Sched_Stunned.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);

                Sched_Flinch = new AISchedule(new AITask(Task_Flinch, Cond_AnimationEnding),
                    new System.TimeSpan(0, 0, 0, 1, 0), AITicket.Involuntary);
                Sched_Flinch.AddSubSchedule(Sched_Die, Cond_HealthBelowZero);
                // The death check is added before the stun check on Flinch.
                Sched_Flinch.AddSubSchedule(Sched_Stunned, Cond_IsStunned);

                 // create the "Do Nothing" schedule
                Sched_DoNothing = new AISchedule(new AITask(Task_DoNothing, Cond_AfterReactionTime),
                    new System.TimeSpan(0, 0, 0, 0, 0), AITicket.Null);
                // Idle waits out the reaction time but breaks into a flinch when damage would
                // cause one.
                Sched_DoNothing.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);

                // create the flee schedule
                Sched_Flee = new AISchedule(new AITask(Task_FleePlayer, Cond_After2Second),
                    new System.TimeSpan(0, 0, 0, 1, 0), AITicket.Evasive);
                Sched_Flee.AddSubSchedule(Sched_Flinch, Cond_ShouldFlinch);
              
                // create the circle player schedule; its action does nothing
                Sched_CirclePlayer = new AISchedule(new AITask(new AIAction(
                    (gameTime, ai) => { }),
                    new AICondition((game, ai) => { return true; })),
                    new System.TimeSpan(), AITicket.Evasive);
                // Its action does nothing and its condition is always true, so only the hit branch
                // into Sched_Flinch gives it any effect.
                Sched_CirclePlayer.AddSubSchedule(Sched_Flinch, Cond_HitByPlayer);
            }
        }
        #endregion
    }
}
