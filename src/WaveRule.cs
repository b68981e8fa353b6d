/*
 * Holds the groups of actions to run during an enemy wave. The constructor creates a default group
 * with no delay or condition, which AddAction fills; AddActionGroup appends further groups, and
 * both flag rules that spawn safe-point crystals or end a wave or level. ResetRule copies every
 * group into the pending list and clears spawners. After that, executeWaveRule is called each
 * update: it checks each pending group's delay and condition, rolls and runs the group's actions,
 * drops executed groups from the pending list, and updates the spawners those actions registered.
 * GetPendingWaveRuleActionsCount counts pending groups and live spawners together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
    public class WaveRule
    {
        public enum WaveRuleType
        {
            SpecificWaveRule, //The rule is only run on given waves (Set MinWave/MaxWave)
            MultipleWaveRule, //Uses the same Wave SpawnMod as the regular enemy spawned (Ignore MinWave/MaxWave)
        }

        /// <summary>
        /// A set of actions run together once its delay and condition pass. ExecuteTime holds the
        /// TotalGameTime seconds at which it ran, which a following DelayPrevGroup group reads.
        /// </summary>
        public class WaveRuleActionGroup
        {
            public enum ConditionType
            {
                None,
                NoEnemies, //Condition has time has passed since the last enemy has been killed. In this case, Delay = Time between last enemy kill and when to take action
                TipOverlayHidden, //Condition has no Tip Overlay is up is visible
                DelayPrevGroup, //Condition is this group has gone "Delay" time after the previous group has been ran
                NoLearnAbilityScreen, //Condition is this group has gone "Delay" time without the LearnAbiltyScreen being shown
            };

            /// <summary>
            /// Read against different clocks: seconds since the wave started for every condition
            /// except NoEnemies, and seconds since the last kill for NoEnemies. DelayPrevGroup must
            /// also wait this long after the previous group's ExecuteTime.
            /// </summary>
            public float Delay;
            public ConditionType Condition;

            public List<WaveRuleAction> Actions;
            public double ExecuteTime;

            public WaveRuleActionGroup(float _delay, ConditionType _condition, List<WaveRuleAction> _actions)
            {
                Delay = _delay;
                Condition = _condition;
                Actions = _actions;
                ExecuteTime = 0.0;
            }
        }

        /// <summary>
        /// One action with a chance, a count range interpolated over the waves, and parameters
        /// whose meaning depends on ActionType.
        /// </summary>
        public class WaveRuleAction
        {
            public enum WaveRuleActionType
            {
                SpawnEnemy = 0,
                SpawnPowerupSafePointCrystal,
                SpawnOffensiveSafePointCrystal,
                SpawnDefensiveSafePointCrystal,
                ShowTipOverlay,
                ModifyLayer,
                AdvanceViewport,
                FinalWave,
                SandSpawnEnemy,       //For Player/Turret Swap Level,
                NextLevel,
                ShowLearnAbilityScreen,
                FadeInSpawnEnemy,
                ShakeScreen
            }
            public WaveRuleActionType ActionType;
            /// <summary>
            /// Compared against Random.NextDouble, which lies in [0, 1), so a chance of 1 or more
            /// always passes.
            /// </summary>
            public float ActionChance; //Chance for the Act to be performed
            public int MinActionCount;
            public int MaxActionCount;
            public bool MultiRoll;     //Follow a different roll process for higher action count than 100% Chance
            public string ActionParamType;
            public string ActionLocation;
            public Vector2? ActionLocationPos;
            public Dictionary<string, string> ActionParams;

            /// <summary>
            /// Locates the action by a named location string; ActionLocationPos stays null.
            /// </summary>
            public WaveRuleAction(WaveRuleActionType type, float chance, int mincount, int maxcount, bool multiRoll, string actionParamType, string actionLocation, Dictionary<string, string> actionParams)
            {
                ActionType = type;
                ActionChance = chance;
                MinActionCount = mincount;
                MaxActionCount = maxcount;
                MultiRoll = multiRoll;
                ActionParamType = actionParamType;
                ActionLocation = actionLocation;
                ActionParams = actionParams;
                ActionLocationPos = null;
            }

            /// <summary>
            /// Locates the action at a fixed position, which SpawnEnemy uses to spawn directly.
            /// </summary>
            public WaveRuleAction(WaveRuleActionType type, float chance, int mincount, int maxcount, bool multiRoll, string actionParamType, Vector2? actionLocationPos, Dictionary<string, string> actionParams)
            {
                ActionType = type;
                ActionChance = chance;
                MinActionCount = mincount;
                MaxActionCount = maxcount;
                MultiRoll = multiRoll;
                ActionParamType = actionParamType;
                ActionLocation = "";
                ActionParams = actionParams;
                ActionLocationPos = actionLocationPos;
            }

            /// <summary>
            /// Dispatches on ActionType. Actions that create spawners register the returned spawner
            /// with waveRule, so it is updated by executeWaveRule and counted as pending until it
            /// dies.
            /// </summary>
            public void executeAction(World world, EnemyWaveController controller, WaveRule waveRule)
            {
                switch (ActionType)
                {
                    // With a fixed position, the enemy spawns at once; without one, a fade-in
                    // spawner is made at ActionLocation.
                    case WaveRuleActionType.SpawnEnemy:
                        //Spawn Enemy
                        if (ActionLocationPos != null)
                            controller.spawnEnemy(ActionParamType, (Vector2)ActionLocationPos);
                        else
                            waveRule.AddSpawner(controller.addFadeInEnemySpawner(waveRule, ActionParamType, ActionParams, ActionLocation));
                        break;
                    case WaveRuleActionType.SpawnPowerupSafePointCrystal:
                        controller.SpawnSafePointCrystal(ActionLocation, SafePointMenu.SafePointMenuType.Powerup);
                        break;
                    case WaveRuleActionType.SpawnOffensiveSafePointCrystal:
                        controller.SpawnSafePointCrystal(ActionLocation, SafePointMenu.SafePointMenuType.Offensive);
                        break;
                    case WaveRuleActionType.SpawnDefensiveSafePointCrystal:
                        controller.SpawnSafePointCrystal(ActionLocation, SafePointMenu.SafePointMenuType.Defensive);
                        break;
                    case WaveRuleActionType.ShowTipOverlay:
                        controller.ShowTipOverlay(ActionParams);
                        break;
                    // This case and the ones below cast the current game state to
                    // GameRunningState, which throws InvalidCastException if another state is
                    // active.
                    case WaveRuleActionType.ModifyLayer:
                        ((GameRunningState)LADGame.Game.CurGameState).GetWorld().ModifyLayer(ActionParams);
                        break;
                    case WaveRuleActionType.AdvanceViewport:
                        ((GameRunningState)LADGame.Game.CurGameState).GetWorld().AdvanceViewport(ActionParams);
                        break;
                    case WaveRuleActionType.NextLevel:
                        ((GameRunningState)LADGame.Game.CurGameState).GetWorld().LoadNextLevel();
                        break;
                    case WaveRuleActionType.FinalWave:
                        //We've won! Turn on the youdidit screen!
                        ((GameRunningState)LADGame.Game.CurGameState).GameWon();
                        break;
                    case WaveRuleActionType.FadeInSpawnEnemy:
                        waveRule.AddSpawner(controller.addFadeInEnemySpawner(waveRule, ActionParamType, ActionParams, ActionLocation));
                        break;
                    case WaveRuleActionType.SandSpawnEnemy:                       
                        waveRule.AddSpawner(controller.addSandEnemySpawner(waveRule, ActionParamType, ActionParams, ActionLocation));
                        break;
                    case WaveRuleActionType.ShowLearnAbilityScreen:
                        //Show Learn Ability Screen
                        ((GameRunningState)LADGame.Game.CurGameState).ShowLearnAbilityScreen(System.Int32.Parse(ActionParamType));
                        break;
                    case WaveRuleActionType.ShakeScreen:
                            // The defaults of 1 second and 5 apply unless the parameters override
                            // them. Duration is parsed with the invariant culture, so "0.5" means
                            // half a second in any locale.
                            float duration = 1.0f;
                            int amount = 5;

                            if (ActionParams.ContainsKey("Duration"))
                            {
                                duration = System.Single.Parse(ActionParams["Duration"], CultureInfo.InvariantCulture);
                            }

                            if (ActionParams.ContainsKey("Amount"))
                            {
                                amount = System.Int32.Parse(ActionParams["Amount"]);
                            }

                            LADGame.Game.StartCameraShake(duration, amount);
                        break;

                }
            }
        }

        private WaveRuleType mWaveRuleType;
        private int mWaveNumber;
        private int mMinWave;
        private int mMaxWave;
        private bool mPriority; //Whether the wave's rules take precedence over a default wave
        private bool mSafePointWaveRule;    //Whether the wave rule spawned a Safe Point Crystal
        private bool mSpecialWaveRule;     //Wave that that isn't in the list, such as FinalWave

        /// <summary>
        /// Every group, with the default group always first, in the order they run.
        /// </summary>
        private List<WaveRuleActionGroup> mWaveRuleActionGroups;
        private WaveRuleActionGroup mDefaultWaveRuleActionGroup;

        //The stuff that the Wave Rule is reading from
        private List<WaveRuleActionGroup> mPendingWaveRuleActionGroups;
        /// <summary>
        /// The most recently run group, whose ExecuteTime gates DelayPrevGroup groups; null until a
        /// group runs after a reset.
        /// </summary>
        private WaveRuleActionGroup mLastExecutedWaveRuleActionGroup;

        

        /// <summary>
        /// Spawners created by actions, updated and removed in executeWaveRule.
        /// </summary>
        private List<Spawner> mSpawners;

        public bool SafePointWaveRule { get { return mSafePointWaveRule; } }
        public bool IsSpecialWaveRule { get { return mSpecialWaveRule; } }
        public bool Priority { get { return mPriority; } }
        public WaveRuleType RuleType { get { return mWaveRuleType; } }
        public int WaveNumber { get { return mWaveNumber; } }
        public int MinWave { get { return mMinWave; } }
        public int MaxWave { get { return mMaxWave; } }

        public WaveRule(WaveRuleType type, int waveNum)
        {
            // MinWave and MaxWave default to 0, which makes the count interpolation use a span of
            // 20 waves.
            init(type, waveNum, false, 0, 0);
        }

        public WaveRule(WaveRuleType type, int waveNum, bool priority)
        {
            init(type, waveNum, priority, 0, 0);
        }

        public WaveRule(WaveRuleType type, int waveNum, bool priority, int minWave, int maxWave)
        {
            init(type, waveNum, priority, minWave, maxWave);
        }
        
        private void init(WaveRuleType type, int waveNum, bool priority, int minWave, int maxWave)
        {
            mWaveRuleType = type;
            mWaveNumber = waveNum;
            mPriority = priority;
            mSafePointWaveRule = false;
            mSpecialWaveRule = false;
            mMinWave = minWave;
            mMaxWave = maxWave;
            // The default group goes in first, so actions added with AddAction are checked before
            // any added group.
            mDefaultWaveRuleActionGroup = new WaveRuleActionGroup(0.0f, WaveRuleActionGroup.ConditionType.None, new List<WaveRuleAction>());
            mWaveRuleActionGroups = new List<WaveRuleActionGroup>();
            mWaveRuleActionGroups.Add(mDefaultWaveRuleActionGroup);

            mPendingWaveRuleActionGroups = new List<WaveRuleActionGroup>();
            mSpawners = new List<Spawner>();
            mLastExecutedWaveRuleActionGroup = null;
        }

        public void AddSpawner(Spawner s)
        {
            mSpawners.Add(s);
        }

        public List<Spawner> GetSpawners()
        {
            // Returns the live list, so changes made by callers affect this rule.
            return mSpawners;
        }

        /// <summary>
        /// Actions land in the default group, which has no delay or condition.
        /// </summary>
        public void AddAction(WaveRuleAction action)
        {
            mDefaultWaveRuleActionGroup.Actions.Add(action);
            if (action.ActionType == WaveRuleAction.WaveRuleActionType.SpawnDefensiveSafePointCrystal ||
                action.ActionType == WaveRuleAction.WaveRuleActionType.SpawnOffensiveSafePointCrystal ||
                action.ActionType == WaveRuleAction.WaveRuleActionType.SpawnPowerupSafePointCrystal)
            {
                mSafePointWaveRule = true;
                mSpecialWaveRule = true;
            }
            else if (action.ActionType == WaveRuleAction.WaveRuleActionType.FinalWave ||
                action.ActionType == WaveRuleAction.WaveRuleActionType.NextLevel)
            {
                mSpecialWaveRule = true;
            }
        }

        public void AddActionGroup(WaveRuleActionGroup actionGroup)
        {
            mWaveRuleActionGroups.Add(actionGroup);
            foreach (WaveRuleAction action in actionGroup.Actions)
            {
                if (action.ActionType == WaveRuleAction.WaveRuleActionType.SpawnDefensiveSafePointCrystal ||
                    action.ActionType == WaveRuleAction.WaveRuleActionType.SpawnOffensiveSafePointCrystal ||
                    action.ActionType == WaveRuleAction.WaveRuleActionType.SpawnPowerupSafePointCrystal)
                {
                    mSafePointWaveRule = true;
                    mSpecialWaveRule = true;
                }
                else if (action.ActionType == WaveRuleAction.WaveRuleActionType.FinalWave ||
                    action.ActionType == WaveRuleAction.WaveRuleActionType.NextLevel)
                {
                    mSpecialWaveRule = true;
                }
            }

        }

        /// <summary>
        /// A rule with no pending groups and no live spawners reports 0.
        /// </summary>
        public int GetPendingWaveRuleActionsCount()
        {
            return mPendingWaveRuleActionGroups.Count() + mSpawners.Count();
        }

        /// <summary>
        /// Must be called before executeWaveRule has anything to run, since the pending list starts
        /// empty. Clearing ExecuteTime and the last executed group restarts DelayPrevGroup chains.
        /// </summary>
        public void ResetRule()
        {
            mSpawners.Clear();
            mLastExecutedWaveRuleActionGroup = null;
            mPendingWaveRuleActionGroups.Clear();
            mPendingWaveRuleActionGroups.Clear();

            //Load Rules into Pending
            foreach (WaveRuleActionGroup actionGroup in mWaveRuleActionGroups)
            {
                actionGroup.ExecuteTime = 0.0;
                mPendingWaveRuleActionGroups.Add(actionGroup);
            }
        }

        /// <summary>
        /// Executes the Wave Rule. Executes a random roll for each action and spawns an enemy if the action succeeds.
        /// </summary>
        /// <param name="waveNumber"></param>
        /// <param name="world"></param>
        public void executeWaveRule(int waveNumber, World world, EnemyWaveController controller, GameTime gameTime)
        {
           // Executed groups are removed after the loop, because removing from
           // mPendingWaveRuleActionGroups while iterating it would throw.
           List<WaveRuleActionGroup> executedActionGroups = new List<WaveRuleActionGroup>();
            //Load Rules into Pending
            foreach (WaveRuleActionGroup actionGroup in mPendingWaveRuleActionGroups)
            {
                bool executeActionGroup = true;
                double timeElapsedSinceWaveStarted = gameTime.TotalGameTime.TotalSeconds - controller.GetWaveStartTime();
                // NoEnemies is left out here because its Delay is measured from the last kill
                // instead.
                if (actionGroup.Delay > 0 && actionGroup.Condition != WaveRuleActionGroup.ConditionType.NoEnemies)
                {
                    if (timeElapsedSinceWaveStarted < actionGroup.Delay)
                        executeActionGroup = false;
                }

                //Check Condition Before Running Actions
                if (actionGroup.Condition == WaveRuleActionGroup.ConditionType.NoLearnAbilityScreen)
                {
                    if (((GameRunningState)LADGame.Game.CurGameState).IsLearnAbilityScreenVisible())
                        executeActionGroup = false;
                }

                // NoEnemies waits until no enemies remain.
                if (actionGroup.Condition == WaveRuleActionGroup.ConditionType.NoEnemies)
                {
                    if (controller.GetRemainingEnemyCount() > 0)
                        executeActionGroup = false;
                }

                if (actionGroup.Condition == WaveRuleActionGroup.ConditionType.TipOverlayHidden)
                {
                    if (((GameRunningState)LADGame.Game.CurGameState).GetTipOverlay().IsVisible() == true)
                        executeActionGroup = false;
                }

                double timeElapsedSinceLastKill = gameTime.TotalGameTime.TotalSeconds - controller.GetLastEnemiesKillTime();
                if (actionGroup.Condition == WaveRuleActionGroup.ConditionType.NoEnemies)
                {
                    // Once none remain, the group still waits until Delay has passed since the
                    // last kill, unless no kill time above 0 is recorded. With a Delay of 3 and
                    // the last kill at 40 s, the group is blocked at 42 s and runs at 43 s.
                    if (controller.GetRemainingEnemyCount() == 0 && controller.GetLastEnemiesKillTime() > 0 && timeElapsedSinceLastKill < actionGroup.Delay)
                        executeActionGroup = false;
                }

                // DelayPrevGroup only applies after some group has run. The group must also be
                // first in the pending list, so chained groups run in order: with the previous
                // group run at 10 s and a Delay of 2, it waits until 12 s.
                if (mLastExecutedWaveRuleActionGroup != null )
                {
                    if (actionGroup.Condition == WaveRuleActionGroup.ConditionType.DelayPrevGroup)
                    {
                        if (mLastExecutedWaveRuleActionGroup.ExecuteTime + actionGroup.Delay > gameTime.TotalGameTime.TotalSeconds || actionGroup != mPendingWaveRuleActionGroups[0])
                        {
                            executeActionGroup = false;
                        }
                    }
                }

                // No group runs while the viewport is advancing.
                if (((GameRunningState)LADGame.Game.CurGameState).GetWorld().AdvancingViewport)
                {
                    executeActionGroup = false;
                }

                if (executeActionGroup)
                {
                    Random r = new Random();

                    foreach (WaveRuleAction action in actionGroup.Actions)
                    {
                        //Interpolate for MinActionCount/MaxActionCount
                        float waveProgress = waveNumber - mMinWave + 1;
                        float waveMaxProgress = mMaxWave > 0 ? mMaxWave - mMinWave + 1 : 20; //If MaxWave has not been set, then cap the interpolation around 20 waves
                        int actDiff = action.MaxActionCount - action.MinActionCount;
                        int actCount = action.MinActionCount + (int)(actDiff * (waveProgress / waveMaxProgress));

                        // MultiRoll rolls once for each execution, while otherwise one roll runs
                        // all or none. With a chance of 0.5 and a count of 4, MultiRoll gives from
                        // 0 to 4 executions, but a single roll gives 0 or 4.
                        if (actCount > 1 && action.MultiRoll)
                        {
                            //100% chance for some enemies 
                            for (int i = 0; i < actCount; i++)
                            {
                                if ((float)r.NextDouble() <= action.ActionChance)
                                {
                                    action.executeAction(world, controller, this);
                                }
                            }
                        }
                        else
                        {
                            if ((float)r.NextDouble() <= action.ActionChance)
                            {
                                for (int i = 0; i < actCount; i++)
                                {
                                    action.executeAction(world, controller, this);
                                }
                            }
                        }
                    }
                    // Records when the group ran, for DelayPrevGroup, and marks it for removal
                    // from the pending list.
                    actionGroup.ExecuteTime = gameTime.TotalGameTime.TotalSeconds;
                    executedActionGroups.Add(actionGroup);
                    mLastExecutedWaveRuleActionGroup = actionGroup;
                }
                
                
            }

            //Update Spawners, Add Dead Spanwers to Remove List
            List<Spawner> spawnersToRemove = new List<Spawner>();
            foreach (Spawner spawner in mSpawners)
            {
                spawner.Update(gameTime);
                // Dead spawners are collected and removed after the loop, so the list is not
                // changed while being iterated.
                if (!spawner.IsAlive())
                {
                    //remove if spawner is dead
                    spawnersToRemove.Add(spawner);
                }
            }

            //Remove Dead Spawners
            foreach (Spawner spawnerToRemove in spawnersToRemove)
            {
                mSpawners.Remove(spawnerToRemove);
            }

            //Remove Pending Actions that have been executed
            foreach (WaveRuleActionGroup executedActionGroup in executedActionGroups)
            {
                mPendingWaveRuleActionGroups.Remove(executedActionGroup);
            }
            executedActionGroups.Clear();

        }
    }    
}
