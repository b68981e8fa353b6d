/*
 * Tracks one enemy's progress through an AISchedule: the index of the current task, when the
 * current step started and when the ticket expired. Callers call Use repeatedly. Each call passes
 * mCurTask by ref into AISchedule.Run, which may move the index or hand back another schedule.
 * When Run returns true but leaves the index where it was, the ticket expires, stamps Ended and
 * forces the enemy to IDLE. When the index moves, or Run returns false with a different schedule,
 * Started is reset and the ticket keeps running.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    public class AITicket
    {
        bool mFirstUse;
        AISchedule mSched;
        int mCurTask;

        // The AISchedule.ActionTypes values as int constants, for switches on Classification.
        public const int Null = (int)AISchedule.ActionTypes.Null;
        public const int Involuntary = (int)AISchedule.ActionTypes.Involuntary;
        public const int Evasive = (int)AISchedule.ActionTypes.Evasive;
        public const int Offensive = (int)AISchedule.ActionTypes.Offensive;
        public const int Defensive = (int)AISchedule.ActionTypes.Defensive;

        /// <summary>
        /// Started is not set here; the first call to Use stamps it.
        /// </summary>
        public AITicket(AISchedule sched)
        {
            mCurTask = 0;
            mSched = sched;
            mFirstUse = true;
            Expired = false;
            Classification = mSched.Classification;
        }

        /// <summary>
        /// An empty ticket: already expired, with no schedule, Classification -1, and a RecoilTime
        /// that reads as zero.
        /// </summary>
        public AITicket()
        {
            mCurTask = 0;
            mSched = null;
            mFirstUse = false;
            Expired = true;
            Classification = -1;
        }

        public bool Expired { get; private set; }
        public DateTime Started { get; private set; }
        public DateTime Ended { get; private set; }
        public DateTime TimerStart { get; set; }
        public int Classification { get; private set; }

        /// <summary>
        /// A ticket without a schedule reports a zero recoil.
        /// </summary>
        public TimeSpan RecoilTime { get { if (mSched == null) { return new TimeSpan(); } else { return mSched.RecoilTime; } } }

        public bool HasSchedule(AISchedule schedule)
        {
            return mSched.Equals(schedule);
        }

        public bool Use(Game game, Enemy ai, GameTime gameTime)
        {
            if (mFirstUse)
            {
                Started = DateTime.Now;
                mFirstUse = false;
            }
            int prevTask;
            AISchedule sched;
            // Compares the full date and time, so a task started before midnight still runs after it.
            if (DateTime.Now.CompareTo(Started) < 0)
            {
                // While Started lies in the future, the schedule is not run and the ticket reports
                // that it did nothing.
                return false;
            }
            // Kept so a Run that leaves the index unchanged can be told apart from one that moved
            // to another task.
            prevTask = mCurTask;
            if (mSched.Run(game, ai, gameTime, ref mCurTask, out sched))
            {
                if (prevTask == mCurTask)
                {
                    ai.State.forceStateChange((int)GameUnit.UNIT_STATE.IDLE);
                    Expired = true;
                    Ended = DateTime.Now;
                    return false;
                }
                else
                {
                    Started = DateTime.Now;
                }
            }
            else if (!mSched.Equals(sched))
            {
                Started = DateTime.Now;
                mSched = sched;
            }
            return true;
        }
    }
}
