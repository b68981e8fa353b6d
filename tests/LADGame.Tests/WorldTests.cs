/*
 * Exercises the running world end to end through the shared fixture: waves and enemies, bosses,
 * safe point menus and their prices, tips, viewport advances and level changes, damage over time,
 * floor, lava and missile hazards, and wave rule timing. Gr, W and P re-read the current running
 * state, world and player on every use, so they follow a new run or level. Act and Run build and
 * execute single wave rule actions. LoadLevel and Quiet put a test in a chosen level, and Quiet
 * empties that level's wave rules while the body runs. Damage is read back from the player's
 * survival score rather than from health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Life_After_Death_Windows_Client.UI.Screens;
using Microsoft.Xna.Framework;
using Xunit;
using Item = Life_After_Death_Windows_Client.SafePointMenu.SafePointMenuItem;
using ItemAction = Life_After_Death_Windows_Client.SafePointMenu.SafePointMenuItem.SafePointMenuItemAction;
using ActionType = Life_After_Death_Windows_Client.WaveRule.WaveRuleAction.WaveRuleActionType;
using Condition = Life_After_Death_Windows_Client.WaveRule.WaveRuleActionGroup.ConditionType;
using MenuType = Life_After_Death_Windows_Client.SafePointMenu.SafePointMenuType;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>
    /// The world: waves and enemies, safe points, tips, arenas and levels, hazards, the final boss.
    /// </summary>
    [Collection("Game")]
    public class WorldTests
    {
        readonly GameFixture F;

        public WorldTests(GameFixture fixture)
        {
            F = fixture;
        }

        GameRunningState Gr { get { return F.Running; } }
        World W { get { return F.Running.GetWorld(); } }
        Player P { get { return F.Running.GetPlayer(); } }
        /// <summary>
        /// Now is the screen manager's last update time. At builds a fixed time at a given second
        /// with a 1/60 step, for driving effects and controllers by hand.
        /// </summary>
        static GameTime Now { get { return ScreenManager.GameTimeFromLastUpdate; } }
        static GameTime At(double seconds) { return new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1 / 60.0)); }
        /// <summary>
        /// Input handlers are called directly with this handler type, as if a key had been pressed.
        /// </summary>
        const ControlMap.ControlMapEntry.HandlerType Pressed = ControlMap.ControlMapEntry.HandlerType.Pressed;

        /// <summary>
        /// Collects every enemy within 99999 units of the origin.
        /// </summary>
        List<Enemy> Enemies() { return W.FindUnitsWithinRange(Vector2.Zero, 99999).OfType<Enemy>().ToList(); }
        /// <summary>
        /// Inverts the survival score with integer division. For example, a survival score of 1970
        /// gives (2000 - 1970) * 2 / 3 = 20.
        /// </summary>
        int DamageTaken() { return (2000 - P.GetScore().SurvivalScore) * 2 / 3; } // survival = 2000 - 1.5 x damage

        static WaveRule.WaveRuleAction Act(ActionType type, string typeId = "", string location = "", Dictionary<string, string> ps = null)
        {
            // Every action gets the same fixed numbers (1, 1, 1) and false, plus an empty
            // parameter dictionary when none is passed.
            return new WaveRule.WaveRuleAction(type, 1, 1, 1, false, typeId, location, ps ?? new Dictionary<string, string>());
        }

        void Run(WaveRule.WaveRuleAction action)
        {
            // Executes the action in the current world against a throwaway specific wave rule
            // numbered 1.
            action.executeAction(W, W.WaveController, new WaveRule(WaveRule.WaveRuleType.SpecificWaveRule, 1));
        }

        void LoadLevel(string id)
        {
            F.StartRun();
            // StartRun already loads the initial level, so only other ids are loaded, and the wait
            // lasts until loading ends and the id matches.
            if (id != GameRunningState.INITIAL_LEVEL)
            {
                F.OnGame(() => W.LoadLevel(id));
                F.WaitUntil(() => !Gr.IsLoadingLevel && W.GetCurLevel().LevelId == id);
            }
        }

        /// <summary>Runs body in a level whose wave rules are held back meanwhile.</summary>
        void Quiet(string level, Action body)
        {
            LoadLevel(level);
            List<WaveRule> rules = null, saved = null;
            F.OnGame(() =>
            {
                // The level's own list is cleared in place, so gotoNextWave advances with nothing
                // to run. The tip is hidden so it does not hold back handlers such as pause.
                rules = W.GetCurLevel().WaveRules;
                saved = rules.ToList();
                rules.Clear();
                W.WaveController.gotoNextWave();
                Gr.GetTipOverlay().SetVisible(false);
            });
            try { body(); }
            finally { F.OnGame(() => { rules.AddRange(saved); W.KillAllEnemies(); }); }
        }

        [Fact]
        public void WaveOneFadesInMeleesThatHitThePlayerDieAndDropDeathEnergy()
        {
            F.StartRun();
            // Waits up to 10 seconds for wave 1 with exactly two Melee enemies, then for them to
            // land a hit.
            F.WaitUntil(() => W.WaveController.WaveCount == 1 && Enemies().Count(e => e.ConfigXML.EnemyType == "Melee") == 2, 10);
            F.WaitUntil(() => P.Health < P.MaxHealth, 15);
            List<Enemy> melees = F.OnGame(() => Enemies());
            // KillAllEnemies repeats on each poll until every captured melee reports dead.
            F.WaitUntil(() => { W.KillAllEnemies(); return melees.All(e => e.IsDead); }, 10);
            foreach (Enemy melee in melees)
            {
                // The player stands on each dead melee for 0.8 seconds, and the assertion expects
                // 20 death energy after both.
                F.OnGame(() => P.Position = melee.Position);
                F.WaitSeconds(0.8);
            }
            Assert.Equal(20, F.OnGame(() => P.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy)));
        }

        [Fact]
        public void RangedEnemyWithinRangeLinesUpTurnsAndHitsThePlayerBehindIt()
        {
            Quiet("sandfactory", () =>
            {
                // The Ranged enemy starts 300 to the right and 100 lower than the player, and the
                // test passes once the player loses health within 8 seconds.
                F.OnGame(() => { P.Position = new Vector2(500, 560); W.WaveController.spawnEnemy("Ranged", new Vector2(800, 660)); });
                F.WaitUntil(() => P.Health < P.MaxHealth, 8);
            });
        }

        [Fact]
        public void DropshipFliesInAndDiesWhenItsHealthRunsOut()
        {
            Quiet("sandfactory", () =>
            {
                // The dropship spawns at a named location and must come inside the world bounds
                // before it is killed.
                Enemy ship = F.OnGame(() => W.WaveController.spawnEnemy("Dropship", "DropshipOffScreenRight"));
                F.WaitUntil(() => W.IsBoundingBoxInWorldBounds(ship.GetBoundingBox()), 10);
                F.OnGame(() => ship.DoDamage(ship.MaxHealth));
                F.WaitUntil(() => ship.IsDead, 3);
            });
        }

        [Fact]
        public void DropshipPatrollingLowInTheBoundsKeepsItsHeading()
        {
            F.StartRun();
            F.OnGame(() =>
            {
                // The ship is placed centred, 10 above the viewport bottom, and is asserted to be
                // in bounds before patrolling.
                Enemy ship = Enemy.CreateEnemy(F.Game, W, new Vector2(W.Viewport.Center.X, W.Viewport.Bottom - 10), Enemy.EnemyConfigs["Dropship"], W.WaveController);
                Assert.True(W.IsBoundingBoxInWorldBounds(ship.GetBoundingBox()));
                // Task_Patrol is a non-public instance field read through reflection from a fresh
                // DropshipAI and invoked once. The heading must then be (-1, 0).
                var patrol = (AIAction)typeof(DropshipAI).GetField("Task_Patrol", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new DropshipAI("Dropship", 0));
                patrol(Now, ship);
                Assert.Equal(new Vector2(-1, 0), ship.Direction);
            });
        }

        [Fact]
        public void FinalBossTurnsToChopAPlayerOnItsRightAndItsDefeatLeadsToTheWin()
        {
            LoadLevel("finalboss");
            F.WaitUntil(() => W.WaveController.WaveCount == 1);
            F.OnGame(() => W.WaveController.gotoNextWave()); // past the learn page, the guards and the safe point
            F.WaitUntil(() => W.GetCurBoss() != null, 15); // wave 2 fades it in; the HUD shows its bar meanwhile
            var boss = (FinalBossEnemy)F.OnGame(() => W.GetCurBoss());
            // The player is put 180 to the boss's right at its height, so a hit means the boss
            // turned and attacked.
            F.OnGame(() => P.Position = new Vector2(boss.Position.X + 180, boss.Position.Y));
            F.WaitUntil(() => P.Health < P.MaxHealth, 10);
            F.OnGame(() => boss.DoDamage(9999));
            F.WaitUntil(() => boss.IsDead && W.GetCurBoss() == null, 5);
            F.WaitUntil(() => F.Game.CurGameState is GameWonState, 10); // FinalWave
            F.OnGame(() =>
            {
                // ToList copies the cutscene screens before each is removed from the manager,
                // which clears them off the stack before later tests.
                foreach (GameScreen screen in F.Game.screenManager.GetScreens().OfType<CutsceneScreen>().ToList())
                    F.Game.screenManager.RemoveScreen(screen);
            });
        }

        [Fact]
        public void FinalBossPhaseFollowsItsHealthAndNeverGoesBack()
        {
            F.StartRun();
            F.OnGame(() =>
            {
                var boss = (FinalBossEnemy)Enemy.CreateEnemy(F.Game, W, new Vector2(900, 500), Enemy.EnemyConfigs["FinalBoss"], W.WaveController);
                // Clears the world's current boss so the created one is tested alone.
                W.SetCurBoss(null);
                // Each pair is a damage amount and the expected phase, and the negative amount
                // heals 200. The pairs place phase 2 between 199 and 198 health and phase 3
                // between 100 and 98, and healing to 298 keeps phase 3.
                foreach (var step in new[] { (101, 1), (1, 2), (98, 2), (2, 3), (-200, 3) }) // 199, 198, 100, 98, 298 of 300
                {
                    boss.AdjustHealth(-step.Item1);
                    boss.UpdatePhase(Now);
                    Assert.Equal(step.Item2, boss.Phase);
                }
            });
        }

        [Fact]
        public void SafePointOpensTheNearCrystalsMenuSellsAndLetsTheWavesGoOn()
        {
            F.StartRun();
            F.OnGame(() =>
            {
                Gr.GetTipOverlay().SetVisible(false);
                // Three crystals are placed: powerup at the viewport's left, offensive at the
                // default location and defensive at the right.
                Run(Act(ActionType.SpawnPowerupSafePointCrystal, location: "ViewportLeft"));
                Run(Act(ActionType.SpawnOffensiveSafePointCrystal));
                Run(Act(ActionType.SpawnDefensiveSafePointCrystal, location: "ViewportRight"));
                // Pressing pause while the crystals are up leaves the game unpaused.
                Gr.PauseGameHandler(null, Pressed, Now);
                Assert.False(Gr.IsPaused());

                // Standing on the defensive crystal decides which menu opens.
                P.Position = W.GetSafePointCrystal(MenuType.Defensive).Position;
                P.SetPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 100);
                Gr.OpenSafePointMenuHandler(null, Pressed, Now);
                Assert.True(Gr.IsSafePointMenuShowing());
                Assert.Equal(MenuType.Defensive, Gr.CurSafePointMenu.MenuType);
                Gr.CurSafePointMenu.SelectMenuItem(Now); // Vitality: max HP +20 for 40
                // 100 - 40 leaves 60, and max health goes from 100 to 120.
                Assert.Equal(60, P.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy));
                Assert.Equal(120, P.MaxHealth);

                Gr.CurSafePointMenu.MenuCloseHandler(null, Pressed, Now);
                Assert.False(Gr.IsSafePointMenuShowing());
                Assert.True(W.HasSafePointCrystal());
                // Exiting removes the crystals, and the wait below shows that the waves spawn
                // again.
                Gr.ExitSafePointHandler(null, Pressed, Now);
                Assert.False(W.HasSafePointCrystal());
            });
            F.WaitUntil(() => Enemies().Count > 0, 10);
        }

        [Fact]
        public void SafePointPricesRiseUnlessFixedStopAtTheLimitAndIgnoreTheGainBuff()
        {
            F.StartRun();
            F.OnGame(() =>
            {
                // Builds a one-action item paid in death energy, with the given cost and use
                // limit.
                Func<string, int, int, Dictionary<string, string>, Item> item = (action, cost, max, ps) =>
                    new Item(new List<ItemAction> { new ItemAction(ItemAction.GetActionType(action), ps, ItemAction.ActionCostCurrency.DeathEnergy, cost) }, action, "") { MaxUseCount = max };
                Func<int> de = () => P.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy);
                var vitality = item("ModifyPlayerStat", 40, 2, new Dictionary<string, string> { { "StatId", "MaxHP" }, { "Amount", "20" } });

                P.SetPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 30);
                vitality.OnSelect(Now, P, W); // too little
                Assert.Equal(30, de());
                Assert.Equal(100, P.MaxHealth);

                P.SetPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 200);
                // Starting from 200: the first use costs 40, giving 160 and 120 health. The second
                // costs 80, giving 80 and 140. The third is at MaxUseCount 2 and changes nothing.
                foreach (var expected in new[] { (160, 120), (80, 140), (80, 140) }) // 40, then 80, then the limit
                {
                    vitality.OnSelect(Now, P, W);
                    Assert.Equal(expected, (de(), P.MaxHealth));
                }

                var heal = item("UseAbility", 15, 0, new Dictionary<string, string> { { "Id", "Heal" } });
                // The fixed cost keeps both heals at 15, so 80 - 30 = 50, and a MaxUseCount of 0
                // does not stop either use.
                heal.FixedCost = true;
                heal.OnSelect(Now, P, W);
                heal.OnSelect(Now, P, W);
                Assert.Equal(50, de());

                // 50 - 20 = 30.
                item("AddPlayerEffect", 20, 0, new Dictionary<string, string> { { "EffectId", "DeathEnergyGainEffect" }, { "Duration", "90" } }).OnSelect(Now, P, W);
                Assert.Equal(30, de()); // the gain buff it buys does not raise its price
            });
        }

        [Fact]
        public void ALearnedItemLeavesTheMenuAndAnEmptyMenuIgnoresTheChooseKey()
        {
            F.StartRun();
            F.OnGame(() =>
            {
                // Loads the offensive menu config and keeps only its LearnAbility items.
                var config = new MenuConfig(@"Content\Config\SafePointMenu_Offensive.xml");
                config.MenuItems.RemoveAll(i => i.SelectActions[0].SelectAction != ItemAction.SafePointMenuItemActionType.LearnAbility);
                var menu = new SafePointMenu(MenuType.Offensive, config, W);
                menu.ShowMenu();
                P.SetPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 100);
                menu.MenuChooseHandler(null, Pressed, Now); // the Sonic Blast shortcut, for 40
                // The learned item has left the menu, so the second choose spends nothing and the
                // menu stays open.
                menu.MenuChooseHandler(null, Pressed, Now);
                Assert.Equal(60, P.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy));
                Assert.True(menu.IsVisible());
            });
        }

        [Fact]
        public void TipShowsUntilDismissedAndHoldsOffPause()
        {
            F.StartRun();
            // The run shows a tip within 5 seconds. While it is up, pause is ignored, and only the
            // tip handler closes it.
            F.WaitUntil(() => Gr.GetTipOverlay().IsVisible(), 5);
            F.OnGame(() =>
            {
                Gr.PauseGameHandler(null, Pressed, Now);
                Assert.False(Gr.IsPaused());
                Gr.TipOverlayHandler(null, Pressed, Now);
                Assert.False(Gr.GetTipOverlay().IsVisible());
            });
        }

        [Fact]
        public void GoScrollsToTheNextArenaAndNextLevelLoadsRobotFactoryThenFinalBoss()
        {
            F.StartRun();
            // Advances the viewport to x 1280.
            F.OnGame(() => Run(Act(ActionType.AdvanceViewport, ps: new Dictionary<string, string> { { "x", "1280" } })));
            Assert.True(F.OnGame(() => W.AdvancingViewport)); // "GO >>>"
            // Each poll nudges the player 40 to the right until the advance finishes, and the
            // viewport must then sit at 1280.
            F.WaitUntil(() => { P.Position = new Vector2(P.Position.X + 40, P.Position.Y); return !W.AdvancingViewport; }, 10);
            Assert.Equal(1280, F.OnGame(() => W.Viewport.X));

            // Starting from the initial level, NextLevel gives robotfactory and then finalboss,
            // and from finalboss it stays there. Each load puts the player at the level's start.
            foreach (string id in new[] { "robotfactory", "finalboss", "finalboss" })
            {
                F.OnGame(() => Run(Act(ActionType.NextLevel)));
                F.WaitUntil(() => !Gr.IsLoadingLevel);
                Assert.Equal(id, F.OnGame(() => W.GetCurLevel().LevelId));
                Assert.Equal(F.OnGame(() => W.PlayerStart), F.OnGame(() => P.Position));
            }
        }

        [Fact]
        public void DamageOverTimeSplitsItsDamageOverItsDurationOrDealsItEachIntervalWithoutOne()
        {
            Quiet("sandfactory", () => F.OnGame(() =>
            {
                // Builds a DOTEffect with the given damage and a 1 second interval, adds a
                // duration only when one is given, and applies it to one target.
                Func<string, string, Enemy, Effect> dot = (damage, duration, target) =>
                {
                    var config = new Effect.EffectConfig("DOTEffect");
                    config.Properties["Damage"] = damage;
                    config.Properties["Interval"] = "1";
                    if (duration != null)
                        config.Properties["Duration"] = duration;
                    Effect effect = Effect.CreateEffect(config, W);
                    effect.SetTargets(new List<GameObject> { target });
                    effect.ApplyEffect();
                    return effect;
                };
                Enemy a = W.WaveController.spawnEnemy("Melee", new Vector2(600, 560)), b = W.WaveController.spawnEnemy("Melee", new Vector2(900, 560));
                Effect split = dot("10", "3", a), endless = dot("7", null, b);
                // Four updates one second apart.
                foreach (double t in new[] { 100, 101, 102, 103 })
                {
                    split.Update(At(t));
                    endless.Update(At(t));
                }
                // The expected values start from 30 health. The endless effect deals its full 7 on
                // each of the three ticks.
                Assert.Equal((30 - 3 * 3, 30 - 3 * 7), (a.Health, b.Health)); // 10 over 3 ticks is 3 a tick
                // The split effect ends with its duration, while the one without a duration stays
                // alive.
                Assert.Equal((false, true), (split.IsAlive(), endless.IsAlive()));
            }));
        }

        /// <summary>Game times at which the player took damage over the next seconds of game time.</summary>
        List<double> Hits(double seconds)
        {
            // Polls the game clock, recording a time whenever DamageTaken grows, until the given
            // game seconds have passed. The wall-clock timeout allows 10 extra seconds.
            var hits = new List<double>();
            int last = F.OnGame(() => DamageTaken());
            double end = F.OnGame(() => Now.TotalGameTime.TotalSeconds) + seconds;
            F.WaitUntil(() =>
            {
                double t = Now.TotalGameTime.TotalSeconds;
                if (DamageTaken() > last) { hits.Add(t); last = DamageTaken(); }
                return t >= end;
            }, seconds + 10);
            return hits;
        }

        static void AssertEveryOneAndAHalfSeconds(List<double> hits, int count)
        {
            // Needs at least count hits, with every gap between 1.4 and 1.65 seconds.
            Assert.True(hits.Count >= count, hits.Count + " hits");
            for (int i = 1; i < hits.Count; i++)
                Assert.InRange(hits[i] - hits[i - 1], 1.4, 1.65);
        }

        [Fact]
        public void FloorAndLavaHurtEveryOneAndAHalfSecondsTheFloorStopsAtASafePointAndMissilesLandOnTheirTargets()
        {
            Quiet("robotfactory", () =>
            {
                F.OnGame(() => P.Position = new Vector2(818, 560)); // on floor1
                List<double> zaps = Hits(4);
                AssertEveryOneAndAHalfSeconds(zaps, 2);
                // Every floor zap costs 10.
                Assert.Equal(10 * zaps.Count, F.OnGame(() => DamageTaken()));
                F.OnGame(() => Run(Act(ActionType.SpawnOffensiveSafePointCrystal)));
                // With a safe point crystal up, the floor deals nothing for 2 seconds.
                Assert.Empty(Hits(2));

                // The crystals are hidden and lava is dropped where the player stands.
                F.OnGame(() => { W.HideAllSafePointCrystals(); W.AddGameObject(new LavaPuddle(P.Position, F.Game, W)); });
                AssertEveryOneAndAHalfSeconds(Hits(3.4), 2); // after the hit on landing

                MissileTarget target = null;
                int before = F.OnGame(() =>
                {
                    // The boss is created only to own the missile target, and clearing the current
                    // boss keeps it out of that slot.
                    Enemy boss = Enemy.CreateEnemy(F.Game, W, new Vector2(1100, 560), Enemy.EnemyConfigs["FinalBoss"], W.WaveController);
                    W.SetCurBoss(null);
                    P.Position = new Vector2(300, 560); // off the puddle
                    target = new MissileTarget(P.Position, boss, F.Game, W);
                    return DamageTaken();
                });
                // After 0.9 seconds the target must still be alive. After that, one hit of exactly
                // 15 must land within 4 seconds.
                F.WaitSeconds(0.9);
                Assert.False(F.OnGame(() => target.IsDead)); // the marker shows for at least a second
                F.WaitUntil(() => DamageTaken() > before, 4);
                Assert.Equal(before + 15, F.OnGame(() => DamageTaken()));
            });
        }

        [Fact]
        public void NoEnemiesGroupWaitsItsDelayFromTheLastKillAndDelayPrevGroupFollowsInOrder()
        {
            Quiet("robotfactory", () =>
            {
                var rule = new WaveRule(WaveRule.WaveRuleType.SpecificWaveRule, 1);
                var waves = F.OnGame(() =>
                {
                    // The rule has three groups. The first has no condition and spawns a Melee at
                    // (600, 560). The second waits 2 on NoEnemies and shows a tip. The third waits
                    // 1 on DelayPrevGroup and places a powerup crystal.
                    rule.AddActionGroup(new WaveRule.WaveRuleActionGroup(0, Condition.None, new List<WaveRule.WaveRuleAction> {
                        new WaveRule.WaveRuleAction(ActionType.SpawnEnemy, 1, 1, 1, false, "Melee", (Vector2?)new Vector2(600, 560), null) }));
                    rule.AddActionGroup(new WaveRule.WaveRuleActionGroup(2, Condition.NoEnemies, new List<WaveRule.WaveRuleAction> {
                        Act(ActionType.ShowTipOverlay, ps: new Dictionary<string, string> { { "TipTitle", "T" }, { "TipText", "t" } }) }));
                    rule.AddActionGroup(new WaveRule.WaveRuleActionGroup(1, Condition.DelayPrevGroup, new List<WaveRule.WaveRuleAction> {
                        Act(ActionType.SpawnPowerupSafePointCrystal) }));
                    // A separate controller is built over this rule and driven only through At
                    // times.
                    var controller = new EnemyWaveController(F.Game, W, new List<WaveRule> { rule });
                    controller.Update(At(100)); // wave 1 starts
                    controller.Update(At(100.1)); // the melee spawns
                    controller.Update(At(105));
                    Assert.Equal(1, controller.GetRemainingEnemyCount());
                    return Tuple.Create(controller, W.FindUnitsWithinRange(new Vector2(600, 560), 1).OfType<Enemy>().Single());
                });
                Enemy melee = waves.Item2;
                F.WaitUntil(() => { melee.DoDamage(9999); return melee.IsDead; }, 5);
                F.OnGame(() =>
                {
                    // Each entry is a time, whether the tip is expected and whether the crystal is
                    // expected. The tip appears between 111.9 and 112.1, two seconds after the 110
                    // update saw no enemies. The crystal follows between 112.9 and 113.2, about
                    // one second after the tip's group.
                    foreach (var step in new[] { (110.0, false, false), (111.9, false, false), (112.1, true, false), (112.9, true, false), (113.2, true, true) })
                    {
                        waves.Item1.Update(At(step.Item1));
                        Assert.Equal((step.Item2, step.Item3), (Gr.GetTipOverlay().IsVisible(), W.HasSafePointCrystal()));
                    }
                    // Hides the tip and crystal so the cleanup in Quiet leaves the world as it
                    // found it.
                    Gr.GetTipOverlay().SetVisible(false);
                    W.HideAllSafePointCrystals();
                });
            });
        }
    }
}
