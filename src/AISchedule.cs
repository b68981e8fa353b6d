/*
 * Keeps an ordered list of AI tasks that an enemy works through one step per call, plus
 * conditional sub-schedules that can take over from it. Run first checks each sub-schedule's
 * condition. The first one found to hold resets the task index to zero, hands the whole call to
 * that sub-schedule, and reports it back through the out parameter. Otherwise the index that the
 * caller keeps advances whenever the current task reports completion. Classification and
 * RecoilTime are only carried along for the caller.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Life_After_Death_Windows_Client
{
    public class AISchedule
    {
        /// <summary>
        /// Because the schedule is the dictionary key, adding the same sub-schedule twice to one
        /// parent throws from Dictionary.Add.
        /// </summary>
        private Dictionary<AISchedule, AICondition> mSubSchedules;

        public enum ActionTypes
        {
            Null = 0,
            Involuntary,
            Evasive,
            Offensive,
            Defensive
        }

        public AISchedule(AITask task, TimeSpan recoilTime)
            : this(task, recoilTime, (int)ActionTypes.Null)
        {
        }
        
        public AISchedule(AITask task, TimeSpan recoilTime, int classification)
        {
            Tasks = new List<AITask>();
            Tasks.Add(task);
            Classification = classification;
            RecoilTime = recoilTime;

            mSubSchedules = new Dictionary<AISchedule, AICondition>();
        }

        public void AddTask(AITask task)
        {
            Tasks.Add(task);
        }

        public void AddSubSchedule(AISchedule sched, AICondition initCond)
        {
            mSubSchedules.Add(sched, initCond);
        }


        /// <summary>
        /// curTask belongs to the caller and must survive between calls. sched tells the caller
        /// which schedule actually ran, so it can keep running a sub-schedule that took over.
        /// </summary>
        public bool Run(Microsoft.Xna.Framework.Game game, Enemy ai, GameTime gameTime, ref int curTask, out AISchedule sched)
        {
            foreach (KeyValuePair<AISchedule, AICondition> pair in mSubSchedules)
            {
                if (pair.Value(game, ai))
                {
                    curTask = 0;
                    return (pair.Key.Run(game, ai, gameTime, ref curTask, out sched));
                }
            }

            sched = this;
            if (Tasks.Count > curTask)
            {
                
                if (Tasks.ElementAt(curTask).Run(game, ai, gameTime))
                {
                    curTask++;
                }

                // This returns false even on the call that finishes the last task. For example,
                // with two tasks, true first comes on the call after the second one completes.
                return false;
            }
            else
            {
                return true;
            }
        }

        public int Classification { get; private set; }

        public TimeSpan RecoilTime { get; private set; }

        public List<AITask> Tasks { get; private set; }        
    }
}
