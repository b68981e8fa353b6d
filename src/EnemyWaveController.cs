/*
 * Runs the enemy wave loop for one World. Each Update drops dead enemies from a tracked list. Once
 * the field is empty and the active WaveRule has no pending actions, Update waits out a
 * five-second gap, advances the wave counter, picks the matching WaveRule and shows a centred wave
 * banner. While a wave is open, Update passes this controller to the rule's executeWaveRule, which
 * can then use spawnEnemy and the spawner builders here. Spawn positions come from nine named
 * WaveSpawnPoint areas built in the constructor and resolved against the world viewport when used.
 * A shown safe-point crystal pauses both wave advancement and spawning.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    public class EnemyWaveController
    {
        /// <summary>
        /// A named rectangle in which enemies appear; GetSpawnCoordinates turns it into one random
        /// point offset by the current world viewport's top-left.
        /// </summary>
        public class WaveSpawnPoint
        {
            /// <summary>
            /// Labels how SpawnArea is meant to be read; every point created in this controller is
            /// ViewportAbsolute.
            /// </summary>
            public enum CoordinateTypes
            {
                WorldPercent,       // Default origin is the worldbounds topleft
                WorldAbsolute,      // Default origin is the worldbounds topleft
                ViewportPercent,    // Default origin is the current viewport topleft
                ViewportAbsolute,   // Default origin is the current viewport topleft
                PlayerPercent,      // Default origin is the players top left
                PlayerAbsolute      // Default origin is the players top left
            };

            public string Name;
            public Rectangle SpawnArea;
            public WaveSpawnPoint.CoordinateTypes CoordinateType;

            public WaveSpawnPoint()
            {
                Name = "";
                SpawnArea = Rectangle.Empty;
                CoordinateType = WaveSpawnPoint.CoordinateTypes.WorldAbsolute;
            }

            public WaveSpawnPoint(string name, Rectangle area, WaveSpawnPoint.CoordinateTypes type)
            {
                Name = name;
                SpawnArea = area;
                CoordinateType = type;
            }

            public Vector2 GetSpawnCoordinates()
            {
                return GetSpawnCoordinates(false);
            }

            /// <summary>
            /// Picks X uniformly across the area, then picks Y between a lower bound and the area
            /// bottom, both offset by the viewport origin. The current game state must be a
            /// GameRunningState, or the cast throws InvalidCastException.
            /// </summary>
            public Vector2 GetSpawnCoordinates(bool ignoreWorldCollision)
            {
                Random rand = LADGame.Game.RandomNumber;
                World world = ((GameRunningState)LADGame.Game.CurGameState).GetWorld();
                Rectangle viewport = world.Viewport;
                Vector2 spawnCoordinates = new Vector2();

                // Random.Next excludes its upper bound: with viewport X 1000, Left 50 and Right
                // 250, X falls in 1050 to 1249.
                spawnCoordinates.X = rand.Next(viewport.X + SpawnArea.Left, viewport.X + SpawnArea.Right);

                int boundBottom = SpawnArea.Bottom;

                if (!ignoreWorldCollision) {
                    // Walks upward from the area bottom one pixel per step until a non-walkable
                    // pixel is met in the chosen column or the area top is passed; the result
                    // becomes the lower bound for the random Y.
                    while (boundBottom >= SpawnArea.Top)
                    {
                        if (!world.IsWalkable((int)spawnCoordinates.X, boundBottom))
                            break;

                        boundBottom--;
                    }

                    boundBottom++; // one pixel less then the closest wall

                    // Never spawn enemies in an area thats taller than the configured
                    // spawn height
                    if (boundBottom > viewport.Y + SpawnArea.Bottom)
                        boundBottom = viewport.Y + SpawnArea.Bottom;
                }
                else
                    boundBottom = SpawnArea.Top;
                
                // Random.Next throws ArgumentOutOfRangeException when its minimum exceeds its
                // maximum; in the collision-checked path the clamp above keeps the bound at or
                // below the upper limit, and an equal pair returns exactly that value.
                spawnCoordinates.Y = rand.Next(boundBottom, viewport.Y + SpawnArea.Bottom);
                return spawnCoordinates;
            }
        }

        protected LADGame mGame;
        protected World mWorld;
        
        /// <summary>
        /// Rules searched at each wave start; the caller's list object itself is kept, or an empty
        /// list when null is passed.
        /// </summary>
        protected List<WaveRule> mWaveRules;
        /// <summary>
        /// Searched in insertion order, so the first entry with a matching name wins; random
        /// selection draws from every entry.
        /// </summary>
        protected List<WaveSpawnPoint> mWaveSpawnPoints;
        /// <summary>
        /// Null between waves and for any wave whose number no rule matches.
        /// </summary>
        protected WaveRule mActiveWaveRule;
        /// <summary>
        /// 0 before the first wave; the first Update that finds the field empty starts wave 1 with
        /// no delay.
        /// </summary>
        protected int mWaveCount;
        /// <summary>
        /// Game time in seconds when the last rule-backed wave began; waves with no rule leave it
        /// unchanged.
        /// </summary>
        protected double mLastWaveTime;
        protected Random mRand;
        /// <summary>
        /// Seconds to wait after a wave ends before the next one may start.
        /// </summary>
        private double mWaveSpawnDelay;
        /// <summary>
        /// 0 means the current wave has not yet been seen to finish; otherwise it holds the game
        /// time at which it finished.
        /// </summary>
        private double mCurWaveFinish;
        private double mCurWaveEstKillTime;
        private double mLastEnemiesKillTime;
        /// <summary>
        /// Enemies spawned through spawnEnemy; Update judges wave completion by this list emptying,
        /// not by the world's object list.
        /// </summary>
        protected List<Enemy> mCurEnemies;

        public int WaveCount
        {
            get { return mWaveCount; }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; returns null when no point matches.
        /// </summary>
        public WaveSpawnPoint GetWaveSpawnPoint(String spawnId)
        {
            for (int i = 0; i < mWaveSpawnPoints.Count; i++)
            {
                if(mWaveSpawnPoints[i].Name.Equals(spawnId))
                {
                    return mWaveSpawnPoints[i];
                }
            }

            return null;
        }

        /// <summary>
        /// With no rules, every wave matches nothing, so each one ends on the next frame and
        /// advances after the spawn delay.
        /// </summary>
        public EnemyWaveController(LADGame game, World world)
        {
            init(game, world, null);
        }

        public EnemyWaveController(LADGame game, World world, List<WaveRule> waveRules)
        {
            init(game, world, waveRules);
        }

        /// <summary>
        /// Zeroes every timer and the wave count, then builds the spawn points from the title-safe
        /// area and the world's viewport and current level as they are now, so later viewport
        /// changes do not move these areas.
        /// </summary>
        private void init(LADGame game, World world, List<WaveRule> waveRules)
        {
            mGame = game;
            mWorld = world;
            mRand = new Random();
            mLastWaveTime    = 0.0;
            mWaveCount       = 0;
            mWaveSpawnDelay  = 5.0;
            mCurWaveFinish   = 0.0;
            mCurWaveEstKillTime = 0.0;
            mLastEnemiesKillTime = 0.0;
            mCurEnemies      = new List<Enemy>();

            if (waveRules != null)
                mWaveRules = waveRules;
            else
                mWaveRules = new List<WaveRule>();

            mActiveWaveRule = null;

            Rectangle title = mGame.TitleSafeArea;

            // Initialize Wave Spawn Points
            mWaveSpawnPoints = new List<WaveSpawnPoint>();
            WaveSpawnPoint viewportLeft;
            WaveSpawnPoint viewportRight;
            // A null level config falls back to the standard side areas.
            LevelConfig curLevelConfig = world.GetCurLevel();

            // the robot factory has some very different sized areas then the rest of the game
            if (curLevelConfig != null && curLevelConfig.LevelId == "robotfactory")
            {
                // Robot factory side areas start at Y 420 and are 228 high, ending at 648, instead
                // of starting at 235 with a height of 400, ending at 635.
                viewportLeft = new WaveSpawnPoint("ViewportLeft", new Rectangle(title.Left, 420, 200, 228), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
                viewportRight = new WaveSpawnPoint("ViewportRight", new Rectangle(title.Right - 300, 420, 200, 228), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            }
            else
            {
                viewportLeft = new WaveSpawnPoint("ViewportLeft", new Rectangle(title.Left, 235, 200, 400), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
                viewportRight = new WaveSpawnPoint("ViewportRight", new Rectangle(title.Right-300, 235, 200, 400), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            }
            WaveSpawnPoint viewportTopMid = new WaveSpawnPoint("ViewportTopMiddle", new Rectangle(450, 400, 235, 230), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            WaveSpawnPoint viewportBottomMid = new WaveSpawnPoint("ViewportBottomMiddle", new Rectangle(450, 400, 430, 420 - 190), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            WaveSpawnPoint viewportSkyLeft = new WaveSpawnPoint("ViewportSkyLeft", new Rectangle(title.Left, 200, 200, 20), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            WaveSpawnPoint viewportSkyRight = new WaveSpawnPoint("ViewportSkyRight", new Rectangle(title.Right-300, 200, 200, 20), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            // A 1x1 area: Random.Next(x, x + 1) always returns x, so the boss X sits 350 pixels
            // left of the title-safe right edge, plus the viewport X; Y can still shift through
            // the collision scan.
            WaveSpawnPoint finalBossSpawnRight = new WaveSpawnPoint("FinalBossSpawnRight", new Rectangle(title.Right-350, 580, 1, 1), WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);

            // Offset from the viewport edges at construction time, not at the moment the point is
            // used.
            WaveSpawnPoint dropShipOffScreenRight = new WaveSpawnPoint("DropshipOffScreenRight",
                                                                       new Rectangle(mWorld.Viewport.Right + 200, 200, 200, 20),
                                                                       WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            WaveSpawnPoint dropShipOffScreenLeft = new WaveSpawnPoint("DropshipOffScreenLeft",
                                                                      new Rectangle(mWorld.Viewport.Left - 200, 200, 200, 20),
                                                                      WaveSpawnPoint.CoordinateTypes.ViewportAbsolute);
            // Set default spawn point locations
            mWaveSpawnPoints.Add(viewportLeft);
            // Lookups by name follow this order, and a "random" location can choose any entry,
            // including the boss and off-screen dropship points.
            mWaveSpawnPoints.Add(viewportRight);
            mWaveSpawnPoints.Add(viewportTopMid);
            mWaveSpawnPoints.Add(viewportBottomMid);
            mWaveSpawnPoints.Add(viewportSkyLeft);
            mWaveSpawnPoints.Add(viewportSkyRight);
            mWaveSpawnPoints.Add(finalBossSpawnRight);
            mWaveSpawnPoints.Add(dropShipOffScreenRight);
            mWaveSpawnPoints.Add(dropShipOffScreenLeft);
        }

        public double GetWaveStartTime()
        {
            return mLastWaveTime;
        }

        /// <summary>
        /// 0 while tracked enemies are alive; otherwise the time the field first became empty in
        /// the current wave.
        /// </summary>
        public double GetLastEnemiesKillTime()
        {
            return mLastEnemiesKillTime;
        }

        /// <summary>
        /// Forces the current wave to end: removes enemies from the world and from the tracked
        /// list, drops the rule and hides crystals. The next Update then sees an empty field,
        /// stamps the finish time and waits the spawn delay before advancing.
        /// </summary>
        public void gotoNextWave()
        {
            mWorld.KillAllEnemies();
            mCurEnemies.Clear();
            mActiveWaveRule = null;
            mWorld.HideAllSafePointCrystals();
        }

        /// <summary>
        /// Runs once per frame; the early returns in the empty-field branch mean that no rule
        /// actions run on a frame where a wave ends or a new one starts.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Dead enemies are gathered first and removed afterwards, because removing from
            // mCurEnemies inside its own foreach would throw InvalidOperationException.
            List<Enemy> deadEnemies = new List<Enemy>();

            // check ememy count
            foreach (Enemy enemy in mCurEnemies)
            {
                if (enemy.IsDead)
                    deadEnemies.Add(enemy);
            }

            foreach (Enemy enemy in deadEnemies)
            {
                mCurEnemies.Remove(enemy);
            }

            // Records the first moment the field is empty; the zero check keeps the timestamp from
            // being overwritten on later frames, and living enemies clear it, so it marks the last
            // kill.
            if (mWaveCount > 0 && mCurEnemies.Count == 0 && mLastEnemiesKillTime == 0.0)
            {
                mLastEnemiesKillTime = gameTime.TotalGameTime.TotalSeconds;
            }
            else if (mCurEnemies.Count > 0)
            {
                mLastEnemiesKillTime = 0.0;
            }
            
            // Start the next round if the enemy count is zero
            if (mCurEnemies.Count <= 0 &&
               (mActiveWaveRule == null ||
                mActiveWaveRule.GetPendingWaveRuleActionsCount() <= 0))
            {
                // The wave counts as over only when no tracked enemy is alive and the rule has no
                // pending actions, so actions still scheduled keep it open. On the first such
                // frame of wave 1 or later, the finish time is stamped and nothing else happens
                // that frame.
                if(mCurWaveFinish == 0.0 && mWaveCount > 0)
                {
                    mCurWaveFinish = gameTime.TotalGameTime.TotalSeconds;
                    return;
                }
                else // wave has been reset
                {
                    // Delay between previous and next round
                    if(mWaveCount > 0 && gameTime.TotalGameTime.TotalSeconds - mCurWaveFinish < mWaveSpawnDelay)
                    {
                        // Example: with the finish stamped at 100.0 s, frames at 103.0 s return
                        // here, and the first frame at or after 105.0 s continues; wave 0 skips
                        // the wait.
                        return;
                    }
                }
                
                // A visible crystal holds the next wave back indefinitely; mCurWaveFinish stays
                // set meanwhile, so once the crystal is hidden no fresh delay is added if five
                // seconds have already passed.
                if(mWorld.HasSafePointCrystal())
                    return;
                
                // Reset round timer
                mCurWaveFinish    = 0.0;
                // Clearing mCurWaveFinish just above re-arms the first-empty-frame stamp for the
                // end of the new wave.
                mCurWaveEstKillTime = 0.0;
                mLastEnemiesKillTime = 0.0;

                // Advance Round Count
                mWaveCount++;

                // The count advances even when no rule matches; such a wave has nothing to spawn,
                // so its finish is stamped on the next frame and it lasts only the spawn delay.
                mActiveWaveRule = null;

                // Find Out if there is a WaveRule specifying this wave
                foreach (WaveRule rule in mWaveRules)
                {
                    // A specific rule matches only its exact wave. A multiple rule matches every
                    // wave divisible by WaveNumber within MinWave and MaxWave, where 0 leaves that
                    // bound open. A multiple rule with WaveNumber 0 makes the modulo throw
                    // DivideByZeroException.
                    if ((rule.RuleType == WaveRule.WaveRuleType.SpecificWaveRule && mWaveCount == rule.WaveNumber) ||
                        (rule.RuleType == WaveRule.WaveRuleType.MultipleWaveRule && (mWaveCount % rule.WaveNumber) == 0 && (rule.MinWave == 0 || mWaveCount >= rule.MinWave) && (rule.MaxWave == 0 || mWaveCount <= rule.MaxWave)))
                    {
                        // A later match replaces the held rule if it is priority and the held one
                        // is not, if the held one is multiple and the later one specific, or if
                        // both are multiple and the later has the larger WaveNumber. Example: at
                        // wave 12, non-priority multiple rules of 3 and 4 yield the rule of 4.
                        if (mActiveWaveRule == null)
                        {
                            mActiveWaveRule = rule;
                        }
                        else if (rule.Priority && !mActiveWaveRule.Priority)
                        {
                            mActiveWaveRule = rule;
                        }
                        else if (mActiveWaveRule.RuleType == WaveRule.WaveRuleType.MultipleWaveRule && rule.RuleType == WaveRule.WaveRuleType.SpecificWaveRule)
                        {
                            mActiveWaveRule = rule;
                        }
                        else if (mActiveWaveRule.RuleType == WaveRule.WaveRuleType.MultipleWaveRule && rule.RuleType == WaveRule.WaveRuleType.MultipleWaveRule && rule.WaveNumber > mActiveWaveRule.WaveNumber)
                        {
                            mActiveWaveRule = rule;
                        }
                    }
                }

                if (mActiveWaveRule != null)
                {
                    mActiveWaveRule.ResetRule(); // reset any useage counters for this rule
                    mLastWaveTime = gameTime.TotalGameTime.TotalSeconds;
                    
                    // if this is a special wave rule then we can't spawn a bunch that we can't estimate
                    if (!mActiveWaveRule.IsSpecialWaveRule)
                    {
                        // Draw round text on screen
                        const string msg = "WAVE ";
                        // The banner is measured in its font so its centre lands at the centre of
                        // the graphics viewport; a 1280x720 viewport and a 200x60 string give
                        // (540, 330).
                        Vector2 pos = new Vector2();
                        Vector2 size = mGame.MinstrelPosterTwoFont.MeasureString(msg + mWaveCount);

                        pos.X = mGame.GraphicsDevice.Viewport.Width / 2 - size.X / 2;
                        pos.Y = mGame.GraphicsDevice.Viewport.Height / 2 - size.Y / 2;
                                                
                        TextEffect fx = new SpriteTextEffect(
                            mGame, mWorld,
                            msg + mWaveCount,
                            pos, new Vector2(0.0f, 0.0f),
                            new Color(106, 90, 205), 
                            2.0f);

                        // Screen space makes pos read as screen pixels rather than world
                        // coordinates; the effect object itself is not kept here.
                        fx.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                    }
                }

                // Returns even after starting a wave, so the new rule first executes on the next
                // frame.
                return;
            }// end if

            // Do some spawning
            if (mActiveWaveRule != null && !mWorld.HasSafePointCrystal())
            {
                // Runs only while a wave is open and no crystal is shown; the rule receives the
                // wave number, the world and this controller.
                mActiveWaveRule.executeWaveRule(mWaveCount, mWorld, this, gameTime);
            }
        }// end update
        
        /// <summary>
        /// Places the crystal 100 pixels below the viewport's vertical centre, 250 pixels in from
        /// the left or right edge, or horizontally centred for any other location string. Example:
        /// viewport Left 1000, Top 0, Width 1280, Height 720 with "ViewportLeft" gives (1250, 460).
        /// </summary>
        public void SpawnSafePointCrystal(String location, SafePointMenu.SafePointMenuType safePointType)
        {
            Rectangle title = mGame.TitleSafeArea;
            Vector2 spawnPos = new Vector2();

            if (location.Equals("ViewportLeft"))
            {
                spawnPos = new Vector2(mWorld.Viewport.Left + 250, (mWorld.Viewport.Top + mWorld.Viewport.Height/2) + 100);
            }
            else if (location.Equals("ViewportRight"))
            {
                spawnPos = new Vector2(mWorld.Viewport.Right - 250, (mWorld.Viewport.Top + mWorld.Viewport.Height / 2) + 100);
            }
            else // center screen
            {
                spawnPos = new Vector2(mWorld.Viewport.Left + mWorld.Viewport.Width / 2, (mWorld.Viewport.Top + mWorld.Viewport.Height / 2) + 100);
            }

            mWorld.ShowSafePointCrystal(safePointType, spawnPos);
        }

        /// <summary>
        /// Both TipTitle and TipText keys must be present, or the indexer throws
        /// KeyNotFoundException, and the current state must be a GameRunningState.
        /// </summary>
        public void ShowTipOverlay(Dictionary<string, string> parameters)
        {
            GameRunningState grs = (GameRunningState)mGame.CurGameState;
            String tip_title = parameters["TipTitle"];
            String tip_text = parameters["TipText"];
            TipOverlay tipOverlay = grs.GetTipOverlay();
            tipOverlay.SetTipTitle(tip_title);
            tipOverlay.SetTipText(tip_text);
            tipOverlay.SetVisible(true);
        }

        public int GetNumAttackingEnemies()
        {
            int numAttacking = 0;

            return numAttacking;
        }// end GetNumAttackingEnemies

        /// <summary>
        /// Counts living tracked enemies plus spawners still held by the active rule, then
        /// subtracts tracked enemies whose IgnoreEnemyCount setting is exactly "true". Example: 5
        /// alive, 2 pending spawners and 1 ignored enemy give 6.
        /// </summary>
        public int GetRemainingEnemyCount()
        {
            int enemyCount = 0;

            // get all currently active enemies (not dead ones)
            enemyCount = mCurEnemies.Count();

            // if we are currently in a wave, add on the number of leftover spawners
            if (mActiveWaveRule != null)
            {
                enemyCount += mActiveWaveRule.GetSpawners().Count;
            }

            // go through the enemies list and remove anything that we don't count
            foreach (Enemy enemy in mCurEnemies)
            {
                if (enemy.ConfigXML.Settings.ContainsKey("IgnoreEnemyCount") && enemy.ConfigXML.Settings["IgnoreEnemyCount"].Equals("true"))
                {
                    enemyCount--;
                }
            }

            return enemyCount;
        }

        /// <summary>
        /// Builds a spawner that shows the enemy type's Idle animation fading in at a resolved
        /// spawn position and holds one SpawnEnemy action for that type at the same position; the
        /// Spawner is returned to the caller.
        /// </summary>
        public Spawner addFadeInEnemySpawner(WaveRule waveRule, String enemyType, Dictionary<string, String> spawnerParams, String location)
        {
            // An unknown location name yields (0, 0), and the effect and action are still built at
            // that point.
            Vector2 spawnPos = GetSpawnPosition(location);

            // The enemy type, its Idle sprite and its animation entries must exist in
            // Enemy.EnemyConfigs, and the numeric and boolean strings must parse, or this throws;
            // floats use the invariant culture so a decimal point reads the same under every
            // locale.
            SpriteSheet spriteSheet = LADGame.Game.Content.Load<SpriteSheet>(Enemy.EnemyConfigs[enemyType].Sprites["Idle"]["file"]);
            Dictionary<string, string> animProps = Enemy.EnemyConfigs[enemyType].Animations["Idle"];

            Animation anim = new Animation("Idle", spriteSheet, LADGame.Game.SpriteBatch,
                                                        int.Parse(animProps["startFrame"]),
                                                        int.Parse(animProps["endFrame"]),
                                                        float.Parse(animProps["fps"], System.Globalization.CultureInfo.InvariantCulture),
                                                        float.Parse(Enemy.EnemyConfigs[enemyType].Sprites["Idle"]["scale"], System.Globalization.CultureInfo.InvariantCulture),
                                                        bool.Parse(animProps["repeat"]),
                                                        bool.Parse(animProps["holdLastFrame"]),
                                                        new Vector2(float.Parse(animProps["originX"], System.Globalization.CultureInfo.InvariantCulture),
                                                                    float.Parse (animProps["originY"], System.Globalization.CultureInfo.InvariantCulture)));

            // Visual Fade In effect
            float duration = 1.0f;
            
            // Duration defaults to 1 second and sets both the fade length and the duration given
            // to the Spawner.
            if (spawnerParams.ContainsKey("Duration"))
            {
                duration = float.Parse(spawnerParams["Duration"], System.Globalization.CultureInfo.InvariantCulture);
            }

            AnimatedEffect enemyAppearingEffect = new AnimatedEffect(
                mGame, mWorld, anim,
                spawnPos, new Vector2(1.0f, 0.0f), 
                AnimatedEffect.AnimatedEffectType.AnimatedSpriteFadeIn, duration);

            // Spawn enemy action
            WaveRule.WaveRuleAction spawnAction =
                new WaveRule.WaveRuleAction(
                    WaveRule.WaveRuleAction.WaveRuleActionType.SpawnEnemy,
                    1.0f, 1, 1, false, 
                    enemyType, spawnPos,
                    spawnerParams);

            List<WaveRule.WaveRuleAction> spawnActions = new List<WaveRule.WaveRuleAction>();
            spawnActions.Add(spawnAction);

            List<AnimatedEffect> effects = new List<AnimatedEffect>();
            effects.Add(enemyAppearingEffect);

            Spawner spawnerFadeIn =
                new Spawner(effects, spawnActions, spawnPos, mWorld, this, waveRule, duration);

            return spawnerFadeIn;
        }

        /*
         * params:
         *   waveRule - the rule to assign this effect to be destroyed with
         *   location - the string spawn location
         *
         */
        public Spawner addSandEnemySpawner(WaveRule waveRule, String enemyType, Dictionary<string, String> spawnerParams, String location)
        {
            // The sand variant always runs a dig effect and a reveal effect for 4 seconds, and it
            // attaches a "sand drop" sound.
            Vector2 spawnPos = GetSpawnPosition(location);

            //  set up the sand dig effect
            SpriteSheet digSpriteSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\Effects\\Sand Dig\\sand_dig");

            // Frames 0 to 12 at 13 fps take about one second per pass, at scale 0.75 and repeating
            // for the effect's 4 seconds.
            Animation digAnim = new Animation("SandDig", digSpriteSheet, LADGame.Game.SpriteBatch, 0, 12, 13.0f, 0.75f, true);
            // Origin as a fraction of the frame: horizontally centred and 72% down, so the dig
            // sits around spawnPos.
            digAnim.FrameOrigin = new Vector2(0.5f, 0.72f);

            AnimatedEffect sandDigEffect = new AnimatedEffect(
                mGame, mWorld, digAnim,
                spawnPos, new Vector2(1.0f, 0.0f), 
                AnimatedEffect.AnimatedEffectType.AnimatedSprite, 4.0f);

            // set up the enemy spawning effect (revealing him in the sand)
            SpriteSheet enemySpriteSheet = LADGame.Game.Content.Load<SpriteSheet>(Enemy.EnemyConfigs[enemyType].Sprites["Idle"]["file"]);
            Dictionary<string, string> animProps = Enemy.EnemyConfigs[enemyType].Animations["Idle"];

            // Unlike the fade-in spawner, the origin here is fixed at bottom-centre (0.5, 1.0)
            // rather than read from config, anchoring the revealed sprite's base at spawnPos.
            Animation enemyAnim = new Animation("Idle", enemySpriteSheet, LADGame.Game.SpriteBatch,
                                                int.Parse(animProps["startFrame"]),
                                                int.Parse(animProps["endFrame"]),
                                                float.Parse(animProps["fps"], System.Globalization.CultureInfo.InvariantCulture),
                                                float.Parse(Enemy.EnemyConfigs[enemyType].Sprites["Idle"]["scale"], System.Globalization.CultureInfo.InvariantCulture),
                                                bool.Parse(animProps["repeat"]),
                                                bool.Parse(animProps["holdLastFrame"]),
                                                new Vector2(0.5f,1.0f));

            AnimatedEffect enemyAppearingEffect = new AnimatedEffect(
                mGame, mWorld, enemyAnim,
                spawnPos, new Vector2(1.0f, 0.0f),
                AnimatedEffect.AnimatedEffectType.SpriteReveal, 4.0f);

            // Now spawn the enemy when the sand goes down, mimicing the effect
            WaveRule.WaveRuleAction spawnAction =
                new WaveRule.WaveRuleAction(
                        WaveRule.WaveRuleAction.WaveRuleActionType.SpawnEnemy,
                        1.0f, 1, 1, false,
                        enemyType, spawnPos,
                        spawnerParams);

            List<WaveRule.WaveRuleAction> spawnActions = new List<WaveRule.WaveRuleAction>();
            spawnActions.Add(spawnAction);

            List<AnimatedEffect> animEffects = new List<AnimatedEffect>();
            // Both effects and the spawner share the same 4-second value.
            animEffects.Add(enemyAppearingEffect);
            animEffects.Add(sandDigEffect);

            Spawner spawnerSandDig =
                new Spawner(animEffects, spawnActions, spawnPos, mWorld, this, waveRule, 4.0f);

            spawnerSandDig.SetSpawnerSound("sand drop");

            return spawnerSandDig;
        }

        public Vector2 GetSpawnPosition(String location)
        {
            return GetSpawnPosition(location, false);
        }

        /// <summary>
        /// An empty string or "random" picks uniformly among all spawn points; otherwise the first
        /// exact name match is used. Any other name returns (0, 0), the value spawnEnemy(string,
        /// Vector2) treats as a failed spawn.
        /// </summary>
        public Vector2 GetSpawnPosition(String location, bool ignoreWorldCollision)
        {
            Random rand = mGame.RandomNumber;
            int spawnPointIndex = -1;

            // Retrieve spawnPoint near the player
            if (location.Equals("") || location.Equals("random"))
            {
                spawnPointIndex = rand.Next(0, mWaveSpawnPoints.Count);
            }
            else
            {
                for(int i = 0; i < mWaveSpawnPoints.Count; i++)
                {
                    if(mWaveSpawnPoints[i].Name.Equals(location))
                    {
                        spawnPointIndex = i;
                        break;
                    }
                }
            }

            if(spawnPointIndex >= 0)
            {
                return mWaveSpawnPoints[spawnPointIndex].GetSpawnCoordinates(ignoreWorldCollision);
            }

            // Failed to spawn...
            return new Vector2(0.0f, 0.0f);
        }

        /// <summary>
        /// IgnoreWorldCollision must be exactly "true" in the enemy type's settings to skip the
        /// walkability scan; a missing key or any other value keeps the scan. An unknown enemyType
        /// throws KeyNotFoundException.
        /// </summary>
        public Enemy spawnEnemy(String enemyType, String location)        // Spawn the enemy
        {
            bool ignoreWorldCollision;

            if (!Enemy.EnemyConfigs[enemyType].Settings.ContainsKey("IgnoreWorldCollision") ||
                !Enemy.EnemyConfigs[enemyType].Settings["IgnoreWorldCollision"].Equals("true"))
            {
                ignoreWorldCollision = false;
            }
            else
            {
                ignoreWorldCollision = true;
            }

            return spawnEnemy(enemyType, GetSpawnPosition(location, ignoreWorldCollision));
        }

        /// <summary>
        /// A position of exactly (0, 0) is read as the failure value from GetSpawnPosition, so no
        /// enemy is created and null is returned; a computed spawn landing on that point is refused
        /// the same way.
        /// </summary>
        public Enemy spawnEnemy(String enemyType, Vector2 spawnPos)
        {
            // if the position passed in isn't 0,0 it means a valid spawn location was found
            if (spawnPos.X == 0 && spawnPos.Y == 0)
                return null;

            Enemy enemy = Enemy.CreateEnemy(mGame, mWorld, spawnPos, Enemy.EnemyConfigs[enemyType], this);
            mWorld.AddGameObject(enemy);

            // Tracking the enemy here is what lets it hold the wave open in Update and be counted
            // by GetRemainingEnemyCount.
            mCurEnemies.Add(enemy);
            return enemy;
        }
    }
}
