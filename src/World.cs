/*
 * Holds the state of the level being played: the level configs, the scrolling layers, the live
 * game objects and global effects, the camera viewport and the walkable area, and it answers the
 * spatial queries units make. The constructor reads every level config once. LoadLevel then
 * rebuilds the level on a thread-pool thread through DoLoadLevel, and Update returns early while
 * the running state reports a load in progress. Each frame, Update merges pending objects, updates
 * and prunes objects and effects, resolves collisions and drives the wave controller. Draw paints
 * background layers, then objects sorted by Y with the player slotted in, then foreground layers.
 * The viewport's locked flag decides whether clamps and bound tests use the viewport itself or a
 * rectangle widened toward the target viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System.Xml.Linq;
using System.Threading;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Keeps the player outside mObjects, so SetPlayer must be called before Update or Draw run:
    /// CheckCollisions and Draw read mPlayer without a null check.
    /// </summary>
    public class World
    {
        private Sprite mBackgroundSprite = null;
        private Sprite mForegroundSprite = null;
        /// <summary>
        /// When set, this sprite's pixels decide walkability: any pixel that is not exactly
        /// Color.Black is walkable. When null, mWalkBounds decides instead.
        /// </summary>
        private Sprite mCollisionMapSprite = null;
        /// <summary>
        /// Rebuilt from the level config on every load; list order is draw order within the
        /// background and foreground passes.
        /// </summary>
        private List<LevelLayer> mLayers = null;
        /// <summary>
        /// Camera rectangle in world coordinates; Draw copies it into each layer sprite's
        /// SourceRect, and while locked it also bounds unit movement.
        /// </summary>
        private Rectangle mViewport = new Rectangle();
        /// <summary>
        /// True keeps units inside mViewport; AdvanceViewport clears it and LockViewport sets it
        /// again.
        /// </summary>
        private bool mViewportLocked = true;
        /// <summary>
        /// Rectangle named by the last AdvanceViewport; while unlocked its width and height widen
        /// the clamp area, and LockViewport snaps mViewport onto it.
        /// </summary>
        private Rectangle mTargetViewport = new Rectangle();
        /// <summary>
        /// While true, Update skips the wave controller, so no waves advance during a camera move.
        /// </summary>
        private bool mAdvancingViewport = false;
        public AIController AIController { get; private set; }

        /// <summary>
        /// Keyed by LevelId and filled once by the constructor; DoLoadLevel and LoadNextLevel only
        /// read it.
        /// </summary>
        private Dictionary<String, LevelConfig> mLevelConfigs = null;
        private LevelConfig mCurLevel = null;
        /// <summary>
        /// Default to 3840 by 720; DoLoadLevel replaces them when the level config gives positive
        /// values.
        /// </summary>
        private int mWorldWidth, mWorldHeight;

        /// <summary>
        /// True only from the object update through the wave update in Update; AddGameObject checks
        /// it to avoid changing mObjects while it is being enumerated.
        /// </summary>
        private bool mIsUpdating = false;
        private List<GameObject> mObjects = new List<GameObject>();
        /// <summary>
        /// Objects added mid-update wait here and join mObjects at the start of the next Update, so
        /// they get their first Update one frame later.
        /// </summary>
        private List<GameObject> mPendingObjects = new List<GameObject>();
        private List<Effect> mEffects = new List<Effect>();
        /// <summary>
        /// Not stored in mObjects, so the mObjects queries never return the player; CheckCollisions
        /// and Draw handle it separately.
        /// </summary>
        private Player mPlayer = null;
        private Vector2 mPlayerStart = new Vector2();

        private Enemy mCurBoss = null;

        private Rectangle mWalkBounds = new Rectangle(0, 235, 0, 0);
        private Rectangle mWorldBounds = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Rectangles that IsWalkable rejects even where the collision map or walk bounds would
        /// allow the point.
        /// </summary>
        private List<Rectangle> mUnwalkables = new List<Rectangle>();
        private LADGame mGame = null;

        private bool mIsVengefulDeathMode = false;

        public Rectangle Viewport { get { return mViewport; } }
        public int Width { get { return mWorldWidth; } }
        public int Height { get { return mWorldHeight; } }
        public Rectangle WalkableBounds { get { return mWalkBounds; } }
        public LADGame Game { get { return mGame; } }

        private EnemyWaveController mEnemyWaveController = null;
        /// <summary>
        /// DoLoadLevel replaces the controller on each load, so a reference read before a load goes
        /// stale.
        /// </summary>
        public EnemyWaveController WaveController { get { return mEnemyWaveController; } }

        /// <summary>
        /// DoLoadLevel creates the three crystals afresh and adds them to mObjects; after that they
        /// stay in the list and are shown or hidden only through IsVisible.
        /// </summary>
        private SafePointCrystal mPowerupSafePointCrystal = null;
        private SafePointCrystal mOffensiveSafePointCrystal = null;
        private SafePointCrystal mDefensiveSafePointCrystal = null;
        /// <summary>
        /// Remembered so ShowSafePointCrystal spawns a new "SAFE POINT!" text only when the last
        /// one is no longer alive.
        /// </summary>
        private TextEffect mSafePointTextEffect = null;

        public Vector2 PlayerStart { get { return mPlayerStart; } }
        public bool ViewportLocked { get { return mViewportLocked; } }
        public bool AdvancingViewport { get { return mAdvancingViewport; } }

        public ScreenManager screenManager { get { return mGame.screenManager; } }

        public World(LADGame game)
        {
            mGame = game;

            //Initialze levels
            this.AIController = new AIController();
            mCurLevel = null;
            mObjects = new List<GameObject>();
            mPendingObjects = new List<GameObject>();
            mIsUpdating = false;
            mIsVengefulDeathMode = false;
            mPowerupSafePointCrystal = null;
            mOffensiveSafePointCrystal = null;
            mDefensiveSafePointCrystal = null;
            mSafePointTextEffect = null;

            mLayers = new List<LevelLayer>();
            mEffects = new List<Effect>();
            mViewportLocked = true;
            mAdvancingViewport = false;

            //Load level configs
            mLevelConfigs = new Dictionary<string, LevelConfig>();
            // Each Level element's config attribute names a file under Content\Config\Levels;
            // Dictionary.Add throws ArgumentException if two files share a LevelId.
            XMLConfigFile levelsConfig = new XMLConfigFile("Content\\Config\\levels.xml");
            IEnumerable<XElement> levelConfigElems = levelsConfig.GetNode("Levels").Elements("Level");
            foreach (XElement levelElem in levelConfigElems)
            {
                String fileName = levelsConfig.GetAttribute(levelElem, "config");
                LevelConfig levelConfig = new LevelConfig("Content\\Config\\Levels\\" + fileName);
                mLevelConfigs.Add(levelConfig.LevelId, levelConfig);
            }

            mWorldWidth = 3840;
            mWorldHeight = 720;

            //Initialize viewport
            mViewport = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width,
                                         game.GraphicsDevice.Viewport.Height);
            // Starts one device-size step down and right with double size; for a 1280x720 device
            // that is (1280, 720, 2560, 1440). DoLoadLevel and AdvanceViewport overwrite it.
            mTargetViewport = new Rectangle(game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height, game.GraphicsDevice.Viewport.Width * 2,
                                         game.GraphicsDevice.Viewport.Height * 2);
            mPlayer = null;

            // Initialize the walk bounds.
            mWalkBounds = new Rectangle(0, 235, mWorldWidth, mWorldHeight - 235);
            mUnwalkables = new List<Rectangle>();

            // Built without wave rules; DoLoadLevel replaces it with one that uses the level's
            // rules.
            mEnemyWaveController = new EnemyWaveController(game, this);
        }

        /// <summary>
        /// Dereferences all three crystals, so it needs DoLoadLevel to have run; Update uses the
        /// result to hold back enemy waves while any crystal is visible.
        /// </summary>
        public bool HasSafePointCrystal()
        {
            return (mDefensiveSafePointCrystal.IsVisible || mPowerupSafePointCrystal.IsVisible || mOffensiveSafePointCrystal.IsVisible);
        }

        /// <summary>
        /// Counts only Enemy objects already in mObjects that are not dead; enemies still in
        /// mPendingObjects are not counted until the next Update merges them.
        /// </summary>
        public int NumAliveEnemies
        {
            get
            {
                int numEnemies = 0;
                foreach (GameObject obj in mObjects)
                {
                    if (obj is Enemy && !obj.IsDead)
                    {
                        numEnemies++;
                    }
                }

                return numEnemies;
            }
        }

        public void SetCurBoss(Enemy boss)
        {
            mCurBoss = boss;
        }

        public Enemy GetCurBoss()
        {
            return mCurBoss;
        }

        /// <summary>
        /// Walks the configs in the dictionary's enumeration order, remembering the previous entry;
        /// the entry after the one matching the current id is loaded. Example with order A, B, C
        /// and current B: A sets prev, B sets prev to B, then at C prev matches and C is chosen. If
        /// the current level is last, nothing loads. It needs mCurLevel to be set.
        /// </summary>
        public void LoadNextLevel()
        {
            String curLevelId = mCurLevel.LevelId;

            LevelConfig prevLevel = null;
            LevelConfig nextLevel = null;
            foreach (KeyValuePair<String, LevelConfig> levelPair in mLevelConfigs)
            {
                if (prevLevel != null && prevLevel.LevelId == curLevelId)
                {
                    nextLevel = levelPair.Value;
                    break;
                }

                prevLevel = levelPair.Value;
            }

            if (nextLevel != null)
            {
                LoadLevel(nextLevel.LevelId);
            }
        }

        public LevelConfig GetCurLevel()
        {
            return mCurLevel;
        }

        /// <summary>
        /// Marks the running state as loading before queueing, so Update stops touching level data
        /// at once, then runs DoLoadLevel on a thread-pool thread. The state object is captured up
        /// front, so EndLoadingLevel goes to that same object even if the current state changes
        /// during the load.
        /// </summary>
        public void LoadLevel(String levelId)
        {
            GameState gameState = mGame.CurGameState;
            if (gameState is GameRunningState)
            {
                ((GameRunningState) gameState).StartLoadingLevel();
            }

            ThreadPool.QueueUserWorkItem((state) =>
            {
                DoLoadLevel(levelId);
                if (gameState is GameRunningState)
                {
                    ((GameRunningState)gameState).EndLoadingLevel();
                }
            });
        }

        /// <summary>
        /// Unknown ids return without changing anything. Otherwise it rebuilds the level in order:
        /// objects, viewport, collision map, sizes, bounds, layers, sprite preloads, waves,
        /// crystals. Only then does it notify the game state, AI, music and player, so each of them
        /// sees a complete level.
        /// </summary>
        public void DoLoadLevel(String levelId)
        {
            if (!mLevelConfigs.ContainsKey(levelId))
            {
                return;
            }

            LevelConfig levelConfig = mLevelConfigs[levelId];
            mCurLevel = levelConfig;

            // Only the live object list and the boss are reset here; mPendingObjects and mEffects
            // keep their contents.
            mObjects.Clear();
            mCurBoss = null;

            mViewport.X = 0;
            mViewport.Y = 0;
            // The viewport goes back to the origin but keeps its size; with the target equal to
            // it, ReachedTargetViewport is true right away.
            mTargetViewport = mViewport;

            mViewportLocked = true;
            mAdvancingViewport = false;

            // A null or empty collision map name leaves mCollisionMapSprite null, so IsWalkable
            // falls back to WalkBounds.
            if (levelConfig.CollisionMapSprite != null && levelConfig.CollisionMapSprite.Length > 0)
            {
                Texture2D collisionMapTex = mGame.Content.Load<Texture2D>(levelConfig.CollisionMapSprite);
                mCollisionMapSprite = new Sprite(collisionMapTex, mGame.SpriteBatch);
            }
            else
            {
                mCollisionMapSprite = null;
            }

            // A zero or negative size in the config falls back to 3840 or 720.
            mWorldWidth = levelConfig.WorldWidth > 0 ? levelConfig.WorldWidth : 3840;
            mWorldHeight = levelConfig.WorldHeight > 0 ? levelConfig.WorldHeight : 720;

            mWorldBounds = new Rectangle(0, 0, mWorldWidth, mWorldHeight);
            mWalkBounds = levelConfig.WalkBounds;
            mUnwalkables = levelConfig.Unwalkables;

            mPlayerStart = levelConfig.PlayerStart;

            mLayers.Clear();
            // Layers are created in config order, which becomes their draw order.
            foreach (LevelConfig.LevelLayerConfig layerConfig in levelConfig.LayerConfigs)
            {
                LevelLayer layer = new LevelLayer(layerConfig, mGame, this);
                mLayers.Add(layer);
            }

            // Preload sprites
            List<Dictionary<String, String>> spritesPreloadConfigs;
            // Preloading only happens under the running state. Each dictionary's "file" value is
            // loaded through the ContentManager, which keeps loaded assets, so later loads of the
            // same name return the cached sheet.
            if (mGame.CurGameState is GameRunningState)
            {
                spritesPreloadConfigs = ((GameRunningState) mGame.CurGameState).getSpritesToPreload(levelId);
            }
            else
            {
                spritesPreloadConfigs = null;
            }

            if (spritesPreloadConfigs != null)
            {
                foreach (Dictionary<String, String> config in spritesPreloadConfigs)
                {
                    SpriteSheet sSheet = mGame.Content.Load<SpriteSheet>(config["file"]);
                }
            }

            // Resets the rules before a new controller gets them, because the same LevelConfig and
            // its rules are reused each time the level loads.
            foreach (WaveRule rule in levelConfig.WaveRules)
            {
                rule.ResetRule();
            }

            mEnemyWaveController = new EnemyWaveController(mGame, this, levelConfig.WaveRules);

            // The crystals are created at the origin; ShowSafePointCrystal later moves each one to
            // its spawn position.
            mPowerupSafePointCrystal = new SafePointCrystal(new Vector2(0, 0), mGame, this, SafePointMenu.SafePointMenuType.Powerup);
            this.AddGameObject(mPowerupSafePointCrystal);

            mOffensiveSafePointCrystal = new SafePointCrystal(new Vector2(0, 0), mGame, this, SafePointMenu.SafePointMenuType.Offensive);
            this.AddGameObject(mOffensiveSafePointCrystal);

            mDefensiveSafePointCrystal = new SafePointCrystal(new Vector2(0, 0), mGame, this, SafePointMenu.SafePointMenuType.Defensive);
            this.AddGameObject(mDefensiveSafePointCrystal);

            // Notified only after layers, waves and crystals exist, so handlers can query them.
            if (mGame.CurGameState is GameRunningState)
            {
                ((GameRunningState)mGame.CurGameState).LevelChanged();
            }

            this.AIController.Reset();

            // Music is always paused; an empty LevelMusic leaves it paused instead of switching
            // tracks.
            SoundManager.Controller.PauseMusic();
            if (levelConfig.LevelMusic != "")
            {
                SoundManager.Controller.ChangeMusic(levelConfig.LevelMusic);
            }


            // The player is told last, after all level state is in place; with no player set yet,
            // this step is skipped.
            if (mPlayer != null)
            {
                mPlayer.LevelLoaded();
            }
        }

        public void SetPlayer(Player p)
        {
            mPlayer = p;
        }

        public Player GetPlayer()
        {
            return mPlayer;
        }

        /// <summary>
        /// Deals 9999 damage to each live Enemy in mObjects; the cast to GameUnit needs Enemy to
        /// derive from it.
        /// </summary>
        public void KillAllEnemies()
        {
            foreach (GameObject obj in mObjects)
            {
                if (obj is Enemy && !obj.IsDead)
                {
                    ((GameUnit)obj).DoDamage(9999);
                }
            }
        }

        /// <summary>
        /// Centers the text on screen: x = width/2 - textWidth/2, so a 1280-wide screen and a
        /// 400-wide string give 640 - 200 = 440. The viewport halves use integer division.
        /// </summary>
        public void StartVengefulDeathMode()
        {
            mIsVengefulDeathMode = true;

            String text = "AVENGE YOUR DEATH!";
            Vector2 textPosition = new Vector2();
            Vector2 sz = mGame.MinstrelPosterTwoFont.MeasureString(text);

            textPosition.X = (mGame.GraphicsDevice.Viewport.Width / 2) - (sz.X / 2.0f);
            textPosition.Y = (mGame.GraphicsDevice.Viewport.Height / 2) - (sz.Y / 2.0f);

            TextEffect effect = new TextEffect(mGame, this, text, textPosition, new Vector2(0, 0), Color.White, mGame.MinstrelPosterTwoFont, 2.0f);
            // Screen space keeps the text fixed on screen instead of scrolling with the world
            // viewport.
            effect.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
        }

        public void EndVengefulDeathMode()
        {
            mIsVengefulDeathMode = false;
        }

        /// <summary>
        /// Adding to a List during its foreach makes the enumerator throw
        /// InvalidOperationException, so additions made during Update are deferred to
        /// mPendingObjects.
        /// </summary>
        public void AddGameObject(GameObject obj)
        {
            if (mIsUpdating)
            {
                mPendingObjects.Add(obj);
            }
            else
            {
                mObjects.Add(obj);
            }
        }

        public void AddGlobalEffect(Effect e)
        {
            mEffects.Add(e);
        }

        /// <summary>
        /// Returns null for any menu type outside the three handled cases.
        /// </summary>
        public SafePointCrystal GetSafePointCrystal(SafePointMenu.SafePointMenuType menuType)
        {
            switch (menuType)
            {
                case SafePointMenu.SafePointMenuType.Powerup:
                    return mPowerupSafePointCrystal;
                case SafePointMenu.SafePointMenuType.Offensive:
                    return mOffensiveSafePointCrystal;
                case SafePointMenu.SafePointMenuType.Defensive:
                    return mDefensiveSafePointCrystal;
            }

            return null;
        }

        /// <summary>
        /// Moves the matching crystal and shows it. The cast requires the running state and throws
        /// InvalidCastException under any other state. The text sits at H/2 - H/4 - 30 vertically,
        /// so 720 gives 360 - 180 - 30 = 150.
        /// </summary>
        public void ShowSafePointCrystal(SafePointMenu.SafePointMenuType menuType, Vector2 spawnPos)
        {
            GameRunningState grs = (GameRunningState)mGame.CurGameState;
            switch (menuType)
            {
                case SafePointMenu.SafePointMenuType.Powerup:
                    mPowerupSafePointCrystal.Position = spawnPos;
                    mPowerupSafePointCrystal.IsVisible = true;
                    break;
                case SafePointMenu.SafePointMenuType.Offensive:
                    mOffensiveSafePointCrystal.Position = spawnPos;
                    mOffensiveSafePointCrystal.IsVisible = true;
                    break;
                case SafePointMenu.SafePointMenuType.Defensive:
                    mDefensiveSafePointCrystal.Position = spawnPos;
                    mDefensiveSafePointCrystal.IsVisible = true;
                    break;
            }

            if (mSafePointTextEffect == null || !mSafePointTextEffect.IsAlive())
            {
                String text = "SAFE POINT!";
                Vector2 textPosition = new Vector2();
                Vector2 sz = mGame.MinstrelPosterTwoFont.MeasureString(text);

                textPosition.X = (mGame.GraphicsDevice.Viewport.Width / 2) - (sz.X / 2.0f);
                textPosition.Y = (mGame.GraphicsDevice.Viewport.Height / 2 - (mGame.GraphicsDevice.Viewport.Height / 4) - 30);

                mSafePointTextEffect = new TextEffect(mGame, this, text, textPosition, new Vector2(0, 0), Color.White, mGame.MinstrelPosterTwoFont, 2.0f);
            }
        }

        public void HideAllSafePointCrystals()
        {
            mPowerupSafePointCrystal.IsVisible = false;
            mOffensiveSafePointCrystal.IsVisible = false;
            mDefensiveSafePointCrystal.IsVisible = false;
        }

        public void HideSafePointCrystal(SafePointMenu.SafePointMenuType menuType)
        {
            GameRunningState grs = (GameRunningState)mGame.CurGameState;
            switch (menuType)
            {
                case SafePointMenu.SafePointMenuType.Powerup:
                    mPowerupSafePointCrystal.IsVisible = false;
                    break;
                case SafePointMenu.SafePointMenuType.Offensive:
                    mOffensiveSafePointCrystal.IsVisible = false;
                    break;
                case SafePointMenu.SafePointMenuType.Defensive:
                    mDefensiveSafePointCrystal.IsVisible = false;
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            GameState gameState = mGame.CurGameState;
            // During a background load, DoLoadLevel is clearing and refilling the lists, so the
            // whole update is skipped.
            if (gameState is GameRunningState && ((GameRunningState)gameState).IsLoadingLevel)
            {
                // Since we're loading a level, don't update level
                return;
            }

            // Update all level layers first
            foreach (LevelLayer layer in mLayers)
            {
                layer.Update(gameTime);
            }

            // Pending objects are merged before mIsUpdating is set, so objects added during the
            // previous frame's update take part in this frame.
            List<GameObject> deadObjects = new List<GameObject>();
            foreach (GameObject obj in mPendingObjects)
            {
                mObjects.Add(obj);
            }
            mPendingObjects.Clear();
            mIsUpdating = true;
            foreach (GameObject obj in mObjects)
            {
                obj.Update(gameTime);
                // The state is checked after the object's own Update, so an object that dies this
                // frame is removed before collisions and Draw.
                if (obj.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                {
                    deadObjects.Add(obj);
                }
            }
            // Removal happens after the loop because removing from mObjects inside its foreach
            // would throw.
            foreach (GameObject obj in deadObjects)
            {
                mObjects.Remove(obj);
            }

            // Effects follow the same update-then-prune pattern, with aliveness coming from
            // IsAlive.
            List<Effect> deadEffects = new List<Effect>();
            foreach (Effect e in mEffects)
            {
                e.Update(gameTime);
                if (!e.IsAlive())
                {
                    deadEffects.Add(e);
                }
            }

            foreach (Effect e in deadEffects)
            {
                mEffects.Remove(e);
            }

            // Runs with mIsUpdating still true, so objects spawned by OnCollision handlers go to
            // mPendingObjects.
            CheckCollisions();

            // Waves are held while the camera advances or any safe point crystal is visible.
            if (!mAdvancingViewport && !HasSafePointCrystal())
            {
                mEnemyWaveController.Update(gameTime);
            }

            mIsUpdating = false;
        }
        /// <summary>
        /// When locked, the clamp area is the viewport. When unlocked, it keeps the viewport's
        /// origin and adds the target's size: viewport (1280,0,1280,720) with target
        /// (2560,0,1280,720) gives (1280,0,2560,1440), so X is clamped to 1280..3840. Both edges
        /// are inclusive.
        /// </summary>
        public Vector2 ClampToWorld(Vector2 pos)
        {
            Rectangle safeArea = mGame.TitleSafeArea;

            Rectangle clampArea = new Rectangle(0, 0, mWorldWidth, mWorldHeight);
            if (mViewportLocked)
            {
                clampArea = mViewport;
            }
            else
            {
                clampArea = new Rectangle(mViewport.Left, mViewport.Top, mViewport.Width + mTargetViewport.Width, mViewport.Height + mTargetViewport.Height);
            }

            pos.X = MathHelper.Clamp(pos.X, clampArea.Left, clampArea.Right);
            pos.Y = MathHelper.Clamp(pos.Y, clampArea.Top, clampArea.Bottom);

            return pos;
        }

        /// <summary>
        /// Tries the full move first. If that is blocked and a collision map exists, it scans down
        /// from the new y for the first walkable row, then tries a horizontal-only move, then stays
        /// put. Example: pos (100,300) moved by (5,-10) is blocked at (105,290); if y = 296 is the
        /// first walkable row, it returns (105,296). Without a collision map, any blocked move
        /// returns pos.
        /// </summary>
        public Vector2 ClampToWalkableWorld(Vector2 pos, float x, float y)
        {
            bool newPosInWalkZone = IsWalkable((int)(pos.X + x), (int)(pos.Y + y));
            if (newPosInWalkZone)
            {
                return new Vector2(pos.X + x, pos.Y + y);
            }
            else if (mCollisionMapSprite != null)
            {
                int newY = (int)(pos.Y + y);
                // The downward scan stops at y = 719 whatever mWorldHeight is.
                while (!IsWalkable((int)(pos.X + x), newY) && newY < 719)
                {
                    newY++;
                }

                if (IsWalkable((int)(pos.X + x), newY))
                {
                    return new Vector2(pos.X + x, newY);
                }
                else if (IsWalkable((int)(pos.X + x), (int)pos.Y))
                {
                    return new Vector2(pos.X + x, pos.Y);
                }
                else
                {
                    return pos;
                }
            }

            return pos;
        }

        /// <summary>
        /// Shifts the box without resizing it, and the left and top edges win. Example: with Right
        /// 1280, a box at X 1250 and width 60 ends at 1310, so X becomes 1220. A box wider than the
        /// area ends up at the left edge.
        /// </summary>
        public Rectangle ClampBoundingBoxToWorld(Rectangle boundingBox)
        {
            Rectangle clampArea = new Rectangle(0, 0, mWorldWidth, mWorldHeight);
            if (mViewportLocked)
            {
                clampArea = mViewport;
            }
            else
            {
                clampArea = new Rectangle(mViewport.Left, mViewport.Top, mViewport.Width + mTargetViewport.Width, mViewport.Height + mTargetViewport.Height);
            }

            if (boundingBox.X < clampArea.Left)
            {
                boundingBox.X = clampArea.Left;
            }
            else if (boundingBox.Right > clampArea.Right)
            {
                boundingBox.X = clampArea.Right - boundingBox.Width;
            }



            if (boundingBox.Y < clampArea.Top)
            {
                boundingBox.Y = clampArea.Top;
            }
            else if (boundingBox.Bottom > clampArea.Bottom)
            {
                boundingBox.Y = clampArea.Bottom - boundingBox.Height;
            }

            return boundingBox;
        }

        /// <summary>
        /// When unlocked, this tests against mWalkBounds, not mWorldBounds.
        /// </summary>
        public bool IsBoundingBoxInWorldBounds(Rectangle bbox)
        {
            if (mViewportLocked)
            {
                return mViewport.Contains(bbox);
            }
            return mWalkBounds.Contains(bbox);
        }

        public bool DoesBoundingBoxIntersectWorldBounds(Rectangle bbox)
        {
            if (mViewportLocked)
            {
                return mViewport.Intersects(bbox);
            }
            return mWalkBounds.Intersects(bbox);
        }

        /// <summary>
        /// When unlocked, this tests against the full world rectangle, which is wider than the walk
        /// bounds used by the two bounding-box tests above.
        /// </summary>
        public bool IsInWorldBounds(Vector2 position)
        {
            if (mViewportLocked)
            {
                return mViewport.Contains((int)position.X, (int)position.Y);
            }
            return mWorldBounds.Contains((int)position.X, (int)position.Y);
        }

        /// <summary>
        /// Centers, then clamps into the world. With a 1280-wide viewport in a 3840-wide world, X
        /// 200 gives -440, clamped to 0; X 3700 gives 3060, clamped to 2560.
        /// </summary>
        public void CenterOn(GameObject obj)
        {
            mViewport.X = (int)obj.Position.X - mViewport.Width / 2;
            mViewport.Y = (int)obj.Position.Y - mViewport.Height / 2;

            mViewport.X = MathHelper.Clamp(mViewport.X,
                0, mWorldWidth - mViewport.Width);
            mViewport.Y = MathHelper.Clamp(mViewport.Y,
                0, mWorldHeight - mViewport.Height);
        }

        /// <summary>
        /// Ignored while the viewport is locked; otherwise the move is clamped the same way as in
        /// CenterOn.
        /// </summary>
        public void Scroll(int x, int y)
        {
            if (!mViewportLocked)
            {
                mViewport.X += x;
                mViewport.Y += y;

                mViewport.X = MathHelper.Clamp(mViewport.X,
                    0, mWorldWidth - mViewport.Width);
                mViewport.Y = MathHelper.Clamp(mViewport.Y,
                    0, mWorldHeight - mViewport.Height);
            }
        }

        /// <summary>
        /// Checks run in order: world bounds, then unwalkable rectangles, then the collision map.
        /// When a map exists, it alone decides, and mWalkBounds is consulted only when there is no
        /// map.
        /// </summary>
        public bool IsWalkable(int x, int y)
        {
            // Check world bounds
            if (x < 0 || x >= mWorldWidth)
                return false;
            if (y < 0 || y >= mWorldHeight)
                return false;

            if (IsInUnwalkables(x, y))
            {
                return false;
            }

            // First check the collision map
            if (mCollisionMapSprite != null)
            {
                Color c = mCollisionMapSprite.getPixelColor(x, y);
                return !c.Equals(Color.Black);
            }

            return mWalkBounds.Contains(x, y);
        }

        public bool IsInUnwalkables(int x, int y)
        {
            for (int i = 0; i < mUnwalkables.Count; i++)
            {
                if (mUnwalkables[i].Contains(x, y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans down from y to the first walkable row in this column; returns 0 when no row below
        /// is walkable, which reads the same as a walkable row at 0.
        /// </summary>
        public int FindNearestWalkableY(int x, int y)
        {
            while (y < mWorldHeight)
            {
                if (IsWalkable(x, y))
                {
                    return y;
                }

                y++;
            }

            return 0;
        }

        public GameUnit FindNearestUnit(Vector2 position, float range)
        {
            return FindNearestUnit(position, range, false);
        }

        /// <summary>
        /// Candidates come from FindUnitsWithinRange, measured from each unit's Position. With
        /// facingDir, a unit whose Direction has a positive dot product with it is skipped: for
        /// facingDir (1,0), a unit facing (-1,0) gives -1 and is kept, while one facing (1,0) gives
        /// 1 and is dropped. Because the test uses &lt;=, the later unit in list order wins a tie.
        /// </summary>
        public GameUnit FindNearestUnit(Vector2 position, float range, bool includeDeadUnits, Vector2? facingDir = null)
        {
            float minDistance = float.MaxValue;
            GameUnit nearestUnit = null;
            List<GameUnit> unitsWithinRange = FindUnitsWithinRange(position, range, includeDeadUnits);
            foreach (GameUnit unit in unitsWithinRange)
            {
                float dist = Vector2.Distance(position, unit.Position);
                bool inAttackRange = true;

                float facingDot = 0;
                if (facingDir != null)
                {
                    Vector2 unitFacingDir = new Vector2(facingDir.Value.X, facingDir.Value.Y);
                    facingDot = Vector2.Dot(unitFacingDir, unit.Direction);
                    if (facingDot > 0)
                    {
                        inAttackRange = false;
                    }
                }

                if (dist <= minDistance && dist <= range && inAttackRange)
                {
                    minDistance = dist;
                    nearestUnit = unit;
                }
            }

            return nearestUnit;
        }

        /// <summary>
        /// Widens the player's box around its center by dBBWidth: X 100 and width 50 with dBBWidth
        /// 20 give X 90 and width 70. Integer division shifts odd values left, so 21 gives X 90 and
        /// width 71. Dead enemies are included.
        /// </summary>
        public List<Enemy> FindEnemiesCollidingWithPlayer(int dBBWidth)
        {
            List<Enemy> collidingUnits = new List<Enemy>();
            Rectangle playerBBox = mPlayer.GetBoundingBox();

            Rectangle exBBox = new Rectangle(playerBBox.X, playerBBox.Y, playerBBox.Width, playerBBox.Height);
            if (dBBWidth > 0)
            {
                exBBox.Width = exBBox.Width + dBBWidth;
                exBBox.X = exBBox.X - dBBWidth / 2;
            }

            foreach (GameObject obj in mObjects)
            {
                if (obj is Enemy)
                {
                    Enemy enemy = (Enemy)obj;
                    Rectangle enemyBBox = enemy.GetBoundingBox();
                    if (exBBox.Intersects(enemyBBox))
                    {
                        collidingUnits.Add(enemy);
                    }
                }
            }

            return collidingUnits;
        }

        /// <summary>
        /// Distance here is measured to each object's bounding-box center. A unit matches only if
        /// it lies on the side that direction.X points to; a unit with the same center X, or a
        /// direction.X of 0, never matches. ToList runs the deferred query once.
        /// </summary>
        public List<GameObject> FindUnitsWithinRange(Vector2 position, float range, bool includeDeadUnits, Vector2 direction)
        {
            var items = from obj in mObjects 
                        let distanceToPosition = Vector2.Distance(position, obj.GetBoundingBoxCenter())
                        where obj is GameUnit
                            && distanceToPosition <= range && 
                            (((position - obj.GetBoundingBoxCenter()).X > 0 && direction.X < 0)
                            || ((position - obj.GetBoundingBoxCenter()).X < 0 && direction.X > 0))
                            && (includeDeadUnits || obj.State.State != (int)GameUnit.UNIT_STATE.DEAD)
                        select obj;
            return items.ToList<GameObject>();
        }
        /// <summary>
        /// Uses the same side test against the single mPlayer, within the inclusive band
        /// minRange..maxRange, and returns a list of zero or one element.
        /// </summary>
        public List<GameObject> FindPlayersWithinRange(Vector2 position, float minRange, float maxRange, bool includeDeadUnits, Vector2 direction)
        {
            // Since we only have one player right now, this method is kind of getting abused
            var player = mPlayer;
            float distanceToPlayer = Vector2.Distance(position, player.Position);
            if ((distanceToPlayer >= minRange && distanceToPlayer <= maxRange)
                && (((position - player.Position).X > 0 && direction.X < 0)
                            || ((position - player.Position).X < 0 && direction.X > 0))
                            && (includeDeadUnits || player.State.State != (int)GameUnit.UNIT_STATE.DEAD))
            {
                List<GameObject> playersList = new List<GameObject>();
                playersList.Add(player);
                return playersList;
            }
            return new List<GameObject>();
        }
        public List<GameUnit> FindUnitsWithinRange(Vector2 position, float range)
        {
            return FindUnitsWithinRange(position, range, false);
        }
        public List<GameUnit> FindUnitsWithinRange(Vector2 position, float range, bool includeDeadUnits)
        {
            // A unit limit of 0 means no limit.
            return FindUnitsWithinRange(position, range, includeDeadUnits, 0);
        }

        /// <summary>
        /// The limit is checked before the distance test and stops the scan, so the result is the
        /// first unitLimit units in list order that are in range, not the nearest ones. Distance
        /// here uses Position, not the bounding-box center.
        /// </summary>
        public List<GameUnit> FindUnitsWithinRange(Vector2 position, float range, bool includeDeadUnits, int unitLimit)
        {
            List<GameUnit> unitsWithinRange = new List<GameUnit>();
            foreach (GameObject obj in mObjects)
            {
                if (obj is GameUnit)
                {
                    if (!includeDeadUnits && obj.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                        continue;

                    if ((unitLimit != 0) && (unitsWithinRange.Count >= unitLimit))
                    {
                        break;
                    }
                    
                    float distanceToPosition = Vector2.Distance(position, obj.Position);
                    if (distanceToPosition <= range)
                    {
                        unitsWithinRange.Add((GameUnit)obj);
                    }
                }
            }

            return unitsWithinRange;
        }

        public List<GameUnit> FindUnitsWithinRect(Rectangle srcRect, bool includeDeadUnits)
        {
            List<GameUnit> unitsWithinRect = new List<GameUnit>();
            foreach (GameObject obj in mObjects)
            {
                if (obj is GameUnit)
                {
                    if (!includeDeadUnits && obj.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                        continue;

                    // Rectangle.Contains includes the left and top edges but not the right and
                    // bottom ones, so a unit exactly on the right edge is left out.
                    if (srcRect.Contains(new Point((int) obj.Position.X, (int) obj.Position.Y)))
                    {
                        unitsWithinRect.Add((GameUnit)obj);
                    }
                }
            }

            return unitsWithinRect;
        }

        public List<GameUnit> FindCollidingEnemies(Rectangle srcRect)
        {
            return FindCollidingEnemies(srcRect, false);
        }

        /// <summary>
        /// Only Enemy objects are tested, by bounding-box intersection with srcRect.
        /// </summary>
        public List<GameUnit> FindCollidingEnemies(Rectangle srcRect, bool includeDeadUnits)
        {
            List<GameUnit> collidingUnits = new List<GameUnit>();
            foreach (GameObject obj in mObjects)
            {
                if (obj is Enemy)
                {
                    if (!includeDeadUnits && obj.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                        continue;

                    Rectangle objBoundingBox = obj.GetBoundingBox();
                    if (objBoundingBox.Intersects(srcRect))
                    {
                        collidingUnits.Add((GameUnit)obj);
                    }
                }
            }

            return collidingUnits;
        }

        public GameUnit FindClosestCollidingEnemy(Rectangle srcRect)
        {
            return FindClosestCollidingEnemy(srcRect, false);
        }

        /// <summary>
        /// Applies the same filter as FindCollidingEnemies, then picks the smallest
        /// center-to-center distance. For src center (100,100) and unit center (103,104), dx = -3
        /// and dy = -4, giving 5. Because the test is a strict &lt;, the earlier unit wins a tie.
        /// </summary>
        public GameUnit FindClosestCollidingEnemy(Rectangle srcRect, bool includeDeadUnits)
        {
            List<GameUnit> collidingUnits = new List<GameUnit>();
            foreach (GameObject obj in mObjects)
            {
                if (obj is Enemy)
                {
                    if (!includeDeadUnits && obj.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                        continue;

                    Rectangle objBoundingBox = obj.GetBoundingBox();
                    if (objBoundingBox.Intersects(srcRect))
                    {
                        collidingUnits.Add((GameUnit)obj);
                    }
                }
            }

            GameUnit closestUnit = null;
            double minDist = double.MaxValue;

            Point srcCenter = srcRect.Center;
            foreach (GameUnit unit in collidingUnits)
            {
                Point other = unit.GetBoundingBox().Center;

                int dx = srcCenter.X - other.X;
                int dy = srcCenter.Y - other.Y;

                double dist = Math.Sqrt(dx*dx + dy*dy);
                if (dist < minDist)
                {
                    minDist = dist;
                    closestUnit = unit;
                }
            }

            return closestUnit;
        }

        /// <summary>
        /// Tests every ordered pair of live, collidable objects in mObjects. Only colliding pairs
        /// are recorded, so a colliding pair's handlers run once per side per frame, while a
        /// non-colliding pair is tested in both orders. Dead state is read as the loop reaches each
        /// object, so a handler that kills an object removes it from later pairs this frame.
        /// </summary>
        public void CheckCollisions()
        {
            // Group object reference pairs used in collision check to avoid redundant comparison results
            List<ICollidable[]> objectsChecked = new List<ICollidable[]>();
            
            // Right now checking obj-to-obj collision every frame, even if objects are on separate planes. Possibly worth optimizing.
            foreach (GameObject objA in mObjects)
            {
                if (objA == null || !objA.Collidable || objA.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                    continue;
                foreach (GameObject objB in mObjects)
                {
                    if (objB == null || !objB.Collidable || objB == objA || objB.State.State == (int)GameUnit.UNIT_STATE.DEAD)
                        continue;

                    ICollidable dynamic = objA;
                    ICollidable s = objB;
                    bool alreadyChecked = false;
                    foreach (ICollidable[] pair in objectsChecked)
                    {
                        if ((pair[0] == dynamic && pair[1] == s) || (pair[0] == s && pair[1] == dynamic))
                        {
                            alreadyChecked = true;
                            break;
                        }
                    }

                    if (!alreadyChecked && dynamic.CheckCollision(s))
                    {
                        dynamic.OnCollision(s);
                        s.OnCollision(dynamic);
                        ICollidable[] newPair = new ICollidable[2];
                        newPair[0] = dynamic;
                        newPair[1] = s;
                        objectsChecked.Add(newPair);
                    }
                }

                // Check player collision in here instead of in the inner loop, so that there's no double handling of
                // collisions (first when player is objA, then when player is objB if it wasn't checked earlier).

                ICollidable player = mPlayer;
                // The player is tested once against each live collidable object; mPlayer must be
                // set.
                if (mPlayer.State.State != (int)GameUnit.UNIT_STATE.DEAD && objA.CheckCollision(player))
                {
                    objA.OnCollision(player);
                    player.OnCollision(objA);
                }
            }
        }

        /// <summary>
        /// Returns the first other object whose CheckCollision accepts source, without looking at
        /// Collidable or dead state; null when none does.
        /// </summary>
        public GameObject IsCollidingWithGameObject(GameObject source)
        {
            foreach (GameObject obj in mObjects)
            {
                if(obj != null && obj != source)
                    if (((ICollidable)obj).CheckCollision(source))
                        return obj;
            }

            return null;
        }

        /// <summary>
        /// Snaps the camera to the target rectangle, size included, and lets waves resume; does
        /// nothing if already locked.
        /// </summary>
        public void LockViewport()
        {
            if (!mViewportLocked)
            {
                mViewportLocked = true;
                mAdvancingViewport = false;
                mViewport = mTargetViewport;
            }
        }

        /// <summary>
        /// True once the viewport's top-left is at or past the target's top-left, so it is reached
        /// only by moving right or down: X 1200 against a target at 1280 is false, and it turns
        /// true once scrolled to 1280.
        /// </summary>
        public bool ReachedTargetViewport(Vector2 position)
        {
            // You are in the target viewport
            return mViewport.Left >= mTargetViewport.Left && mViewport.Top >= mTargetViewport.Top;
        }

        /// <summary>
        /// Missing keys default to 0, 0, 1280 and 720; Int32.Parse throws FormatException on values
        /// that are not integers. Unlocking widens the clamp area, and the advancing flag holds
        /// waves until LockViewport.
        /// </summary>
        public void AdvanceViewport(Dictionary<String, String> actionParams)
        {
            int x = 0, y = 0, width = 1280, height = 720;
            if (actionParams.ContainsKey("x"))
            {
                x = Int32.Parse(actionParams["x"]);
            }
            if (actionParams.ContainsKey("y"))
            {
                y = Int32.Parse(actionParams["y"]);
            }
            if (actionParams.ContainsKey("width"))
            {
                width = Int32.Parse(actionParams["width"]);
            }
            if (actionParams.ContainsKey("height"))
            {
                height = Int32.Parse(actionParams["height"]);
            }

            Rectangle viewport = new Rectangle(x, y, width, height);

            mViewportLocked = false;
            mTargetViewport = viewport;
            mAdvancingViewport = true;
        }

        /// <summary>
        /// "Id" must be present, or the indexer throws KeyNotFoundException; an unknown layer id is
        /// ignored.
        /// </summary>
        public void ModifyLayer(Dictionary<String, String> actionParams)
        {
            String layerId = actionParams["Id"];

            LevelLayer layer = GetLayerById(layerId);
            if (layer != null)
            {
                bool hasVisibilityChanges = false;
                bool hasFadeChanges = false;
      
                if (actionParams.ContainsKey("Visible"))
                {
                    hasVisibilityChanges = true;
                    layer.SetVisible(Boolean.Parse(actionParams["Visible"]));
                }

                if (actionParams.ContainsKey("Effect"))
                {
                    hasFadeChanges = true;
                    SpriteEffect.SpriteEffectType effect = SpriteEffect.SpriteEffectType.None;
                    // Any Effect value other than "fadein" or "fadeout" sets the effect to None.
                    if (actionParams["Effect"].Equals("fadein"))
                    {
                        effect = SpriteEffect.SpriteEffectType.FadeIn;                      
                    }
                    else if (actionParams["Effect"].Equals("fadeout"))
                    {
                        effect = SpriteEffect.SpriteEffectType.FadeOut;
                    }

                    layer.BackgroundSpriteEffect.SetEffect(effect);
                  
                }

                if (actionParams.ContainsKey("EffectDuration"))
                {
                
                    // The invariant culture makes "0.5" parse the same on every machine locale.
                    float duration = float.Parse(actionParams["EffectDuration"], System.Globalization.CultureInfo.InvariantCulture);
                    layer.BackgroundSpriteEffect.SetDuration(duration);
                }

                if (actionParams.ContainsKey("TriggerStartLayerEntity"))
                {
                    String entityId = actionParams["TriggerStartLayerEntity"];
                    LevelLayerEntity entity = layer.GetLayerEntityById(entityId);
                    if (entity != null)
                    {
                        entity.Start();
                    } 
                }

                // The fade is started only when Visible and Effect arrive in the same call; an
                // Effect alone is configured but not started here.
                if (hasVisibilityChanges)
                {
                    if (hasFadeChanges)
                    {
                        layer.BackgroundSpriteEffect.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first layer whose id matches exactly (case-sensitive), or null.
        /// </summary>
        public LevelLayer GetLayerById(String id)
        {
            foreach (LevelLayer layer in mLayers)
            {
                if (layer.GetId().Equals(id))
                {
                    return layer;
                }
            }

            return null;
        }

        /// <summary>
        /// Changes only visibility; unlike ModifyLayer, it starts no fade effect.
        /// </summary>
        public void SetLayerVisibility(String layerId, bool visible)
        {
            LevelLayer layer = GetLayerById(layerId);
            if (layer != null)
            {
                layer.SetVisible(visible);
            }
        }

        /// <summary>
        /// Draw order is background layers, then shadows, then Y-sorted units, projectiles and
        /// similar objects with the player inserted, then foreground layers, then the remaining
        /// objects, which therefore appear above the foreground.
        /// </summary>
        public void Draw()
        {
            foreach (LevelLayer layer in mLayers)
            {
                if (layer.IsVisible() && layer.GetLayerScenePosition() == LevelLayer.LayerScenePosition.Background)
                {
                    Sprite bgSprite = layer.BackgroundSprite;
                    if (bgSprite != null)
                    {
                        bgSprite.SourceRect = mViewport;
                    }
                    layer.Draw();
                }
            }

            List<GameObject> dynamicWorldObjs = new List<GameObject>();
            List<GameObject> staticWorldObjs = new List<GameObject>();

            int i = 0;
            foreach (GameObject obj in mObjects)
            {
                if (obj != null)
                {
                    // Shadows are drawn during the sorting pass, before any object body, so every
                    // shadow lies beneath every unit.
                    if (obj.HasShadow)
                    {
                        obj.DrawShadow();
                    }

                    if ((obj is AnimatedEffect && ((AnimatedEffect)obj).EffectZOrdering == AnimatedEffect.EffectZOrder.SortPosition)
                        || obj is SafePointCrystal || obj is GameUnit || obj is Projectile || obj is LavaPuddle || obj.ObjectType == GameObject.GameObjectType.WorldObject)
                    {
                        float pY = obj.Position.Y;
                        i = 0;
                        // This insertion sort places an object after all objects with equal or
                        // smaller Y, so equal Y keeps list order and lower objects draw later, on
                        // top.
                        while (i < dynamicWorldObjs.Count && pY >= dynamicWorldObjs[i].Position.Y)
                        {
                            i++;
                        }

                        dynamicWorldObjs.Insert(i, obj);
                    }
                    else
                    {
                        float pY = obj.Position.Y;
                        i = 0;
                        while (i < staticWorldObjs.Count && pY >= staticWorldObjs[i].Position.Y)
                        {
                            i++;
                        }

                        staticWorldObjs.Insert(i, obj);
                    }
                }
            }

            if (mPlayer.HasShadow)
            {
                mPlayer.DrawShadow();
            }

            float pPlayerY = mPlayer.Position.Y;
            i = 0;
            // Inserted with the same rule: for dynamic Ys [200, 300] and a player at 300, i moves
            // past both, and the player draws after the object at 300.
            while (i < dynamicWorldObjs.Count && pPlayerY >= dynamicWorldObjs[i].Position.Y)
            {
                i++;
            }

            dynamicWorldObjs.Insert(i, mPlayer);

            foreach (GameObject obj in dynamicWorldObjs)
            {
                obj.Draw();
            }

            foreach (LevelLayer layer in mLayers)
            {
                if (layer.IsVisible() && layer.GetLayerScenePosition() == LevelLayer.LayerScenePosition.Foreground)
                {
                    layer.BackgroundSprite.SourceRect = mViewport;
                    layer.Draw();
                }
            }

            foreach (GameObject obj in staticWorldObjs)
            {
                obj.Draw();
            }
        }

        
    }
}
