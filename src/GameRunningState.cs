using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using Life_After_Death_Windows_Client.UI.Screens;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// The core game.  Has to do everything that a normal platform game would have to do.
    /// </summary>
	class GameRunningState : GameState
	{
        /// <summary>
        /// The maximum intensity the death desaturate shader can have
        /// </summary>
        public const short SHADER_DESAT_MAX_INTENSITY = 70;

        /// <summary>
        /// The maximum intensity the music can have when the player is in vengeful death mode
        /// </summary>
        public const float MUSIC_MAX_VOLUME = 1.0f;

        /// <summary>
        /// The maximum intensity the sounds can have when the player is in vengeful death mode
        /// </summary>
        public const float SOUNDFX_MAX_VOLUME = 1.0f;

        /// <summary>
        /// The "normal" game mode
        /// </summary>
        public const int GAME_MODE_NORMAL = 0;

        /// <summary>
        /// The game is paused
        /// </summary>
        public const int GAME_MODE_PAUSED = 1;

        /// <summary>
        /// Player is in vengeful death mode
        /// </summary>
        public const int GAME_MODE_VENGEFULDEATH = 2;

        /// <summary>
        /// The time in between vengeful death mode meter updates
        /// </summary>
        public const double VENGEFUL_DEATH_UPDATE_INTERVAL = 1.0d;

        /// <summary>
        /// The name of the initial level that the controller should load
        /// </summary>
        public const string INITIAL_LEVEL = "sandfactory";
	    
        /// <summary>
        /// The player object
        /// </summary>
	    private Player mPlayer;

        /// <summary>
        /// The game world
        /// </summary>
        private World mWorld;

        /// <summary>
        /// Holds the reference to the InputManager for this game.  All input should go through this object
        /// </summary>
        private InputManager mInputManager;

        /// <summary>
        /// Whichever safe point menu is currently showing.
        /// </summary>
        private SafePointMenu mCurSafePointMenu;

        /// <summary>
        /// Sprite that is shown on the loading screen
        /// </summary>
        private Sprite mLoadingScreenSprite;

        private PausePopupMenuScreen popupMenu;

        /// <summary>
        /// A mapping of load conditions to a list of all sprites that should be preloaded
        /// </summary>
        private Dictionary<string, List<Dictionary<string, string>>> mSpritesToPreload;
        private CutsceneScreen mClosingCutscene;

        /// <summary>
        /// Is the game fully loaded yet?
        /// </summary>
        public bool IsFullyLoaded { get; set; }

        /// <summary>
        /// Returns true if the game is about to load a level, regardless of if the game has signalled it has started loading
        /// </summary>
        public bool IsLoadingLevel { get { return mIsLoadingLevel; } }

        /// <summary>
        /// Returns the Player object.
        /// </summary>
        /// <returns></returns>
        public Player GetPlayer()
        {
            return mPlayer;
        }

        /// <summary>
        /// Returns the World object.
        /// </summary>
        /// <returns></returns>
        public World GetWorld()
        {
            return mWorld;
        }

        /// <summary>
        /// Returns the tip overlay.
        /// </summary>
        public TipOverlay GetTipOverlay()
        {
            return mTipOverlay;
        }

        /// <summary>
        /// Returns the current safe point menu.
        /// </summary>
        public SafePointMenu CurSafePointMenu { get { return mCurSafePointMenu; } }

        /// <summary>
        /// Returns a list of sprite information (file and node) for inserting into a Preloader object, for the given condition
        /// </summary>
        /// <param name="loadWhen">The condition to use to generate the list of sprites to load</param>
        public List<Dictionary<string, string>> getSpritesToPreload(string loadWhen)
        {
            // An unknown condition yields a new empty list rather than null, so callers can
            // iterate the result without checking.
            if (mSpritesToPreload.ContainsKey(loadWhen))
            {
                return mSpritesToPreload[loadWhen];
            }
            return new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// The controller game mode.
        /// </summary>
        public int GameMode { get{return mGameMode;} }

        /// <summary>
        /// The control map that holds the global game bindings.
        /// </summary>
        public ControlMap PlayerControlMap { get { return mControlMap; } }

        public GameRunningState(LADGame game) : base(game)
        {
            mInputManager = game.getInputManager();
            mControlMap = new ControlMap();
            mSpritesToPreload = new Dictionary<string, List<Dictionary<string, string>>>();
            IsFullyLoaded = false;

            mLastGameMode = GAME_MODE_NORMAL;
            mGameMode = GAME_MODE_NORMAL;//Set the initial game mode to normal
            mLastVengefulModeUpdate = 0;
            mIsLoadingLevel = false;

            // Two slots means at most two status messages are on screen at once.
            mStatusMessages = new StatusMessage[2];
            mPendingStatusMessages = new List<StatusMessage>();

            mWorld = new World(mGame);

            mCurSafePointMenu = null;

            mPausedByGuide = false;

            // The starting volumes are set once per state instance; vengeful death mode later
            // overwrites them.
            SoundManager.Controller.MusicVolume = 0.1f;
            SoundManager.Controller.SoundEffectVolume = 0.5f;


            //Prepare Control Map
            ControlMap.ControlMapEntry pauseBinding = new ControlMap.ControlMapEntry("Pause", Buttons.Start, Keys.Escape);
            pauseBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, PauseGameHandler);
            mControlMap.AddBinding(pauseBinding);

            ControlMap.ControlMapEntry hideTipBinding = new ControlMap.ControlMapEntry("HideTipOverlay", Buttons.A, Keys.Escape);
            hideTipBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, TipOverlayHandler);
            mControlMap.AddBinding(hideTipBinding);

            ControlMap.ControlMapEntry openMenuBinding = new ControlMap.ControlMapEntry("OpenSafePointMenu", Buttons.A, Keys.Enter);
            openMenuBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, OpenSafePointMenuHandler);
            mControlMap.AddBinding(openMenuBinding);

            ControlMap.ControlMapEntry boundExitSafePoint = new ControlMap.ControlMapEntry("ExitSafePoint", Buttons.B, Keys.Escape);
            boundExitSafePoint.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, ExitSafePointHandler);
            mControlMap.AddBinding(boundExitSafePoint);
        }
        public void ExitClosingCutsceneHandler(CutsceneScreen screen)
        {
            mClosingCutscene.ExitScreen();
        }
        public void GameWon()
        {
            // The score is passed before the closing cutscene screen is added and started on top
            // of the win state.
            GameWonState state = (GameWonState)mGame.changeState(GameState.GAME_STATE_WON);
            state.SetScore(mPlayer.GetScore());

            mClosingCutscene = new CutsceneScreen(mInputManager, null, "closing",
                    (int)CutsceneScreen.CUTSCENE_ACTIONS.SCENE_ClosingCutsceneCenter,
                    ExitClosingCutsceneHandler);

            ScreenManager.Instance.AddScreen(mClosingCutscene,null);
            mClosingCutscene.Start();
        }
        /// <summary>
        /// Handler for when the pause game binding is triggered
        /// </summary>
        public void PauseGameHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (mGameMode == GAME_MODE_PAUSED)
            {
                return;//If the game's already paused, skip
            }
            // Pause is refused while a safe point crystal is present or a tip is visible. This is
            // because both Escape and Start also drive those bindings, and pausing would otherwise
            // swallow the same key press.
            if (!mWorld.HasSafePointCrystal() && !mTipOverlay.IsVisible())
            {
                TogglePaused();
            }
        }
        /// <summary>
        /// Handler for when the tip hide binding is triggered
        /// </summary>
        public void TipOverlayHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (mTipOverlay.IsVisible())
            {
                mTipOverlay.SetVisible(false);
            }
        }
        /// <summary>
        /// Handler for when the open safe point menu binding in triggered
        /// </summary>
        public void OpenSafePointMenuHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            SafePointCrystal defensiveCrystal = mWorld.GetSafePointCrystal(SafePointMenu.SafePointMenuType.Defensive);
            SafePointCrystal offensiveCrystal = mWorld.GetSafePointCrystal(SafePointMenu.SafePointMenuType.Offensive);
            SafePointCrystal powerupCrystal = mWorld.GetSafePointCrystal(SafePointMenu.SafePointMenuType.Powerup);
            if (defensiveCrystal.IsVisible && defensiveCrystal.CanActivate())
            {
                // A menu is opened only if it is not already the visible menu. Crystals are
                // checked in a fixed order (defensive, offensive, powerup), so when more than one
                // can activate, only the first one opens.
                if (mCurSafePointMenu == null || (mCurSafePointMenu != null && (mCurSafePointMenu.MenuType != SafePointMenu.SafePointMenuType.Defensive || !mCurSafePointMenu.IsVisible())))
                {
                    ShowSafePointMenu(SafePointMenu.SafePointMenuType.Defensive);
                }
            }
            else if (offensiveCrystal.IsVisible && offensiveCrystal.CanActivate())
            {
                if (mCurSafePointMenu == null || (mCurSafePointMenu != null && (mCurSafePointMenu.MenuType != SafePointMenu.SafePointMenuType.Offensive || !mCurSafePointMenu.IsVisible())))
                {
                    ShowSafePointMenu(SafePointMenu.SafePointMenuType.Offensive);
                }
            }
            else if(powerupCrystal.IsVisible && powerupCrystal.CanActivate())
            {
                if (mCurSafePointMenu == null || (mCurSafePointMenu != null && (mCurSafePointMenu.MenuType != SafePointMenu.SafePointMenuType.Powerup || !mCurSafePointMenu.IsVisible())))
                {
                    ShowSafePointMenu(SafePointMenu.SafePointMenuType.Powerup);
                }
            }
        }

        /// <summary>
        /// Handler for when we want to exit out of the current safe point menu.
        /// </summary>
        public void ExitSafePointHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (mWorld.HasSafePointCrystal())
            {
                // Escape or B only dismisses the crystals when no safe point menu is visible.
                // While a menu is open, Update routes input to the menu instead of to this map.
                if (mCurSafePointMenu == null || (mCurSafePointMenu != null && !mCurSafePointMenu.IsVisible()))
                {
                    //Hide all the crystals.
                    mWorld.HideAllSafePointCrystals();
                }
            }
        }

        /// <summary>
        /// Resets the game to a series of default settings
        /// </summary>
        public override void Reset()
        {
            
            mWorld.LoadLevel(INITIAL_LEVEL);
            mGameMode = GAME_MODE_NORMAL;
        }

        /// <summary>
        /// Resets all the safe point menus.
        /// </summary>
        public void ResetSafePointMenus()
        {
            mPowerupSafePointMenu.ResetMenu();
            mOffensiveSafePointMenu.ResetMenu();
            mDefensiveSafePointMenu.ResetMenu();
        }

        /// <summary>
        /// Toggles the game to between paused and not paused modes
        /// </summary>
        public void TogglePaused()
        {
            if (mGameMode == GAME_MODE_PAUSED)
            {
                EndPause();
                return;
            }
            StartPause();
        }

        /// <summary>
        /// Method checks if guide is showing.  If so starts pause and remembers pause started by the guide.
        /// If the game is paused and pause was started by the guide, it will end the pause if the guide is not longer
        /// showing.
        /// </summary>
        private void checkPauseGuide()
        {
            // Opening the system guide pauses the game and records that the guide caused the
            // pause. Only such a pause is lifted automatically when the guide closes, so a manual
            // pause survives the guide being opened and closed.
            if (mGameMode != GAME_MODE_PAUSED && Guide.IsVisible)
            {
                StartPause(true);
            }
            else if (mGameMode == GAME_MODE_PAUSED && mPausedByGuide && !Guide.IsVisible)
            {
                EndPause();
            }
        }

        /// <summary>
        /// Starts the games paused state
        /// </summary>
        public void StartPause(bool guideShown = false)
        {
            // Re-entering pause is ignored so that mLastGameMode is never overwritten with PAUSED.
            // That would otherwise leave EndPause unable to leave the paused mode.
            if (mGameMode == GAME_MODE_PAUSED)
            {
                return;
            }
            GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);//Turn off the vibration
            //do stuff to start paused state
            mLastGameMode = mGameMode;
            SoundManager.Controller.PlaySound("Arcade Action 01");
            SoundManager.Controller.PauseMusic();
            mGameMode = GAME_MODE_PAUSED;
            mPausedByGuide = guideShown;
            mPlayer.SetXVelocity(0);
            mPlayer.SetYVelocity(0);

            // Only one pause popup is added to the screen manager at a time. EndPause and
            // LevelChanged remove it and clear the reference.
            if (popupMenu == null)
            {
                popupMenu = new PausePopupMenuScreen("",mInputManager);
                ScreenManager.Instance.AddScreen(popupMenu, null);
            }
        }

        /// <summary>
        /// Ends the game pause
        /// </summary>
        public void EndPause()
        {
            SoundManager.Controller.PlaySound("Arcade Action 04");
            SoundManager.Controller.PlayMusic();
            // This restores the mode saved by StartPause. It assumes StartPause ran first;
            // otherwise the previous mode is left as it was.
            mGameMode = mLastGameMode;
            mPausedByGuide = false;
            //do stuff to end paused state
            if (popupMenu != null)
            {
                ScreenManager.Instance.RemoveScreen(popupMenu);
                popupMenu = null;
            }
        }
        public void StartLoadingLevel()
        {
            mIsLoadingLevel = true;
        }

        public void EndLoadingLevel()
        {
            mIsLoadingLevel = false;
        }

        /// <summary>
        /// Called when the game world changes to a new level, so that we can remove the pause menu if it is showing
        /// </summary>
        public void LevelChanged()
        {
            if (popupMenu != null)
            {
                ScreenManager.Instance.RemoveScreen(popupMenu);
                popupMenu = null;
            }
        }

        public bool IsPaused()
        {
            return mGameMode == GAME_MODE_PAUSED;
        }

        /// <summary>
        /// Loads static textures
        /// </summary>
        public override void LoadContent()
        {
            mLoadingScreenSprite = new Sprite(mGame.Content.Load<Texture2D>(@"Sprites\UI\Screens\LoadingScreen"), LADGame.Game.SpriteBatch);
            base.LoadContent();
        }

        /// <summary>
        /// Loads game content, as well as preloads textures for updating and drawing
        /// </summary>
        public void LoadGameContent()
        {
            // Loading runs at most once. Later calls return early, so the config dictionaries,
            // whose Add calls would throw on repeated names, are not rebuilt.
            if (IsFullyLoaded)
            {
                return;
            }
            //First load all the abilities
            Ability.AbilityConfigs = new Dictionary<String, AbilityConfig>();
            XMLConfigFile abilityFile = new XMLConfigFile("Content\\Config\\abilities.xml");
            IEnumerable<XElement> abilities = abilityFile.GetNode("Abilities").Elements("Ability");
            foreach (var ability in abilities)
            {
                AbilityConfig cfg = new AbilityConfig(@"Content\Config\Abilities\" + ability.Attribute("config").Value);
                // Names must be unique within each file, because Dictionary.Add throws on a
                // duplicate key. Each missing "config" or "name" attribute throws a
                // NullReferenceException.
                Ability.AbilityConfigs.Add(ability.Attribute("name").Value, cfg);

                //set preloader values
                string loadWhen = ability.Attribute("load") != null ? ability.Attribute("load").Value : "gameload";
                if (!mSpritesToPreload.ContainsKey(loadWhen))
                {
                    mSpritesToPreload[loadWhen] = new List<Dictionary<string, string>>();
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> kvp in cfg.Sprites)
                {
                    mSpritesToPreload[loadWhen].Add(kvp.Value);
                }
            }

            Enemy.EnemyConfigs = new Dictionary<String, EnemyConfig>();

            XMLConfigFile enemyFile = new XMLConfigFile(@"Content\Config\enemies.xml");
            IEnumerable<XElement> enemies = enemyFile.GetNode("Enemies").Elements("Enemy");
            foreach (var enemy in enemies)
            {
                EnemyConfig cfg = new EnemyConfig(@"Content\Config\Enemies\" + enemy.Attribute("config").Value);
                Enemy.EnemyConfigs.Add(enemy.Attribute("name").Value, cfg);

                //set preloader values
                string loadWhen = enemy.Attribute("load") != null ? enemy.Attribute("load").Value : "gameload";
                if (!mSpritesToPreload.ContainsKey(loadWhen))
                {
                    mSpritesToPreload[loadWhen] = new List<Dictionary<string, string>>();
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> kvp in cfg.Sprites)
                {
                    mSpritesToPreload[loadWhen].Add(kvp.Value);
                }
            }

            //Now projectiles
            XMLConfigFile projectileFile = new XMLConfigFile(@"Content\Config\projectiles.xml");
            IEnumerable<XElement> projectiles = projectileFile.GetNode("Projectiles").Elements("Projectile");
            Projectile.ProjectileConfigs = new Dictionary<String, ProjectileConfig>();
            foreach (var proj in projectiles)
            {
                // Projectile config paths are resolved directly under Content\Config, unlike
                // abilities and enemies, which have their own subfolders.
                ProjectileConfig cfg = new ProjectileConfig(@"Content\Config\" + proj.Attribute("config").Value);
                Projectile.ProjectileConfigs.Add(proj.Attribute("name").Value, cfg);

                //set preloader values
                string loadWhen = proj.Attribute("load") != null ? proj.Attribute("load").Value : "gameload";
                if (!mSpritesToPreload.ContainsKey(loadWhen))
                {
                    mSpritesToPreload[loadWhen] = new List<Dictionary<string, string>>();
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> kvp in cfg.Sprites)
                {
                    mSpritesToPreload[loadWhen].Add(kvp.Value);
                }
            }

            SafePointMenu.TextureBottom1 =  LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\bottom1");
            SafePointMenu.TextureBottom2 = LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\bottom2");
            SafePointMenu.TextureItem_select_box = LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\item_select_box");
            SafePointMenu.TextureLeft_edge = LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\left_edge");
            SafePointMenu.TextureMiddle_divide = LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\middle_divide");
            SafePointMenu.TextureTop = LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\top");
            SafePointMenu.TextureWidget_scrollbar = LADGame.Game.Content.Load<Texture2D>(@"Sprites\UI\Menus\Upgrades\widget_scrollbar");


            MenuConfig menuPowerupConfig = new MenuConfig("Content\\Config\\SafePointMenu_Powerup.xml");
            mPowerupSafePointMenu = new SafePointMenu(SafePointMenu.SafePointMenuType.Powerup,
                                                menuPowerupConfig, mWorld);
            mPowerupSafePointMenu.FixedCost = true;
            
            MenuConfig menuOffensiveConfig = new MenuConfig("Content\\Config\\SafePointMenu_Offensive.xml");
            mOffensiveSafePointMenu = new SafePointMenu(SafePointMenu.SafePointMenuType.Offensive,
                                                menuOffensiveConfig, mWorld);

            MenuConfig menuDefensiveConfig = new MenuConfig("Content\\Config\\SafePointMenu_Defensive.xml");
            mDefensiveSafePointMenu = new SafePointMenu(SafePointMenu.SafePointMenuType.Defensive,
                                                menuDefensiveConfig, mWorld);

            //Preload all textures needed for the game (not the abilities)
            if (mSpritesToPreload.ContainsKey("gameload"))
            {
                List<Dictionary<string, string>> preload = mSpritesToPreload["gameload"];
                foreach (Dictionary<string, string> sheet in preload)
                {
                    mGame.Content.Load<SpriteSheet>(sheet["file"]);
                }
            }

            // The player is created only after all ability, enemy and projectile configs are in
            // place.
            mPlayer = new Player(mGame,mInputManager,mWorld);
            mHUDUI = new HUDUI(mGame, mWorld);

            mTipOverlay = new TipOverlay(mGame, "Test Title",
                 "This is a test of the tip overlay feature.  Press ESC to close me.",
                 new Vector2(mGame.GraphicsDevice.Viewport.Width / 2 - 367, mGame.GraphicsDevice.Viewport.Height / 2 - 169));

            // The nine meter textures are named ability_charge_meter_1 to ability_charge_meter_9,
            // while the array is indexed 0 to 8. This is why the file name uses i + 1.
            mAbilityChargeMeterSprites = new Sprite[9];
            for (int i = 0; i < 9; i++)
            {
                mAbilityChargeMeterSprites[i] = new Sprite(mGame.Content.Load<Texture2D>(@"Sprites\UI\HUD\ability_charge_meter_"+(i+1)), mGame.SpriteBatch);
            }
            mAbilityChargeMeterNumbersSprite = new Sprite(mGame.Content.Load<Texture2D>(@"Sprites\UI\HUD\ability_charge_meter_numbers"), mGame.SpriteBatch);
            mAbilityChargeMeterNumbersRects = new Rectangle[10];
            // Each rectangle gives the position of one digit inside the
            // ability_charge_meter_numbers texture, and the array index is the digit it shows. The
            // draw code indexes this array directly by digit value, so the order must stay 0
            // through 9.
            mAbilityChargeMeterNumbersRects[0] = new Rectangle(5, 2, 28, 30);
            mAbilityChargeMeterNumbersRects[1] = new Rectangle(37, 2, 21, 29);
            mAbilityChargeMeterNumbersRects[2] = new Rectangle(60, 2, 27, 29);
            mAbilityChargeMeterNumbersRects[3] = new Rectangle(90, 2, 29, 30);
            mAbilityChargeMeterNumbersRects[4] = new Rectangle(118, 2, 30, 30);
            mAbilityChargeMeterNumbersRects[5] = new Rectangle(148, 2, 30, 30);
            mAbilityChargeMeterNumbersRects[6] = new Rectangle(179, 2, 30, 30);
            mAbilityChargeMeterNumbersRects[7] = new Rectangle(208, 2, 27, 30);
            mAbilityChargeMeterNumbersRects[8] = new Rectangle(236, 2, 30, 30);
            mAbilityChargeMeterNumbersRects[9] = new Rectangle(266, 2, 30, 30);

            mLearnAbilityScreen = new LearnAbilityScreen(mGame, mPlayer);

            IsFullyLoaded = true;
        }

        /// <summary>
        /// Updates the game logic and all objects in the game.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // While a level loads, nothing updates, including input, guide pause handling and
            // status message expiry.
            if (mIsLoadingLevel) {
                return;
            }
            bool exiting = false;
            // Input is routed to exactly one consumer per frame, in priority order: the visible
            // safe point menu, then the learn-ability screen, then the global control map. While
            // either menu is open, the pause, tip and crystal bindings are not processed.
            if (mCurSafePointMenu != null && mCurSafePointMenu.IsVisible())
            {
                exiting = true;
                mCurSafePointMenu.Update(gameTime);
            }
            else if (mLearnAbilityScreen != null && mLearnAbilityScreen.IsVisible())
            {
                mLearnAbilityScreen.Update(gameTime);
            }
            else
            {
                mControlMap.HandleInput(mInputManager, gameTime);
            }
            
            checkPauseGuide();

            //Calculate the game visuals if the game is in vengeful death mode
            if (mGameMode == GAME_MODE_PAUSED || (mCurSafePointMenu != null && mCurSafePointMenu.IsVisible()) || 
                (mLearnAbilityScreen != null && mLearnAbilityScreen.IsVisible()))
            {
                mPlayer.HaltMovingState();
            }
            else
            {
                if (mGameMode == GAME_MODE_VENGEFULDEATH)
                {
                    // During vengeful death mode, the desaturation strength, music volume and
                    // effect volume all scale linearly with the death meter percentage. For
                    // example, at 50 percent the intensity is (short)(0.5 * 70) = 35 and both
                    // volumes are 0.5.
                    mGame.DesaturatePP.Intensity = (short)((mPlayer.CalcDeathMeterPercentage() / 100.0) * SHADER_DESAT_MAX_INTENSITY);
                    SoundManager.Controller.MusicVolume = ((float)mPlayer.CalcDeathMeterPercentage()/100.0f)*GameRunningState.MUSIC_MAX_VOLUME;
                    SoundManager.Controller.SoundEffectVolume = ((float)mPlayer.CalcDeathMeterPercentage() / 100.0f) * GameRunningState.SOUNDFX_MAX_VOLUME;
                    // A full meter, or an open safe point menu in this same update, ends the mode
                    // as a success. Because `exiting` is set only when the menu was updated this
                    // frame, the success path is taken before the interval check.
                    if (mPlayer.CalcDeathMeterPercentage() >= 100 || exiting)
                    {
                        EndVengefulDeathMode(true);
                    }
                    else
                    {
                        TimeSpan curTime = gameTime.TotalGameTime;
                        // The empty-meter check runs at most once per
                        // VENGEFUL_DEATH_UPDATE_INTERVAL seconds of game time, not every frame. A
                        // meter that rounds to 0 ends the mode as a failure and pauses the music.
                        if (curTime.TotalSeconds >= mLastVengefulModeUpdate + VENGEFUL_DEATH_UPDATE_INTERVAL)
                        {
                            if (Math.Round(mPlayer.CalcDeathMeterPercentage()) <= 0)
                            {
                                EndVengefulDeathMode(false);
                                SoundManager.Controller.PauseMusic();
                            }
                            // The timestamp is refreshed on every interval tick, whether or not
                            // the mode ended, so the next check is measured from this one.
                            mLastVengefulModeUpdate = gameTime.TotalGameTime.TotalSeconds;
                        }
                    }
                }
                mPlayer.Update(gameTime);
                // The world and HUD update only while this state is still the game's current
                // state. Player.Update can switch states, for example to game over, in the same
                // frame, and the world should then no longer advance.
                if (this == mGame.CurGameState)
                {
                    mWorld.Update(gameTime);
                    mHUDUI.Update(gameTime);
                }
            }

            // Pending messages get their real spawn time here, because the unique overload has no
            // GameTime. They are pushed in queue order, so the last queued message ends up in slot
            // 0. The list is cleared afterwards so each message is added once.
            foreach (StatusMessage curMessage in mPendingStatusMessages)
            {
                AddStatusMessage(curMessage.Text, gameTime, curMessage.TextColor);
            }
            mPendingStatusMessages.Clear();
            for(int i = 0; i < mStatusMessages.Length; i++)
            {
                if (mStatusMessages[i] != null)
                {
                    // A status message disappears 3 seconds of game time after it was spawned.
                    if (gameTime.TotalGameTime.TotalSeconds - mStatusMessages[i].SpawnTime >= 3)
                    {
                        //Remove this message
                        mStatusMessages[i] = null;
                    }
                }
            }
        }

        private void DrawPausedMenu()
        {
            popupMenu.Draw(ScreenManager.GameTimeFromLastUpdate);
        }


        private void DrawLoadingScreen()
        {
            mGame.GraphicsDevice.Clear(Color.Black);
            Rectangle screenSize = mGame.GraphicsDevice.Viewport.Bounds;
            mLoadingScreenSprite.Draw(screenSize);
        }


        /// <summary>
        /// Draws all of the game's graphics on the screen.
        /// </summary>
        public override void Draw()
        {
            Rectangle titleSafeRect = mGame.TitleSafeArea;
            // The loading screen replaces all other drawing while a level loads. The title-safe
            // rectangle is read before the check but used only for status messages.
            if (mIsLoadingLevel)
            {
                DrawLoadingScreen();
                return;
            }
            mWorld.Draw();

            // While paused, only the world is drawn; the HUD, charge meter, messages and menus are
            // skipped, and the pause popup draws itself through the screen manager.
            if(IsPaused()){
                //We don't want to draw any menu stuff if we're paused.
                return;
            }
            
            string percentOutput;
            if (mGameMode == GAME_MODE_VENGEFULDEATH)
            {
                percentOutput = string.Format("Meter Percentage: {0}%", Math.Round(mPlayer.CalcDeathMeterPercentage()));
                mGame.SpriteBatch.DrawString(mGame.ArialFont, percentOutput, new Vector2(10, 100), Color.Red);
            }
            string advanceLine;
            if (mWorld.AdvancingViewport)
            {
                advanceLine = "GO >>>";
                Vector2 ln = mGame.MinstrelPosterTwoFont_28pt.MeasureString(advanceLine);
                mGame.SpriteBatch.DrawString(mGame.MinstrelPosterTwoFont_28pt,
                    advanceLine,
                    new Vector2(mGame.GraphicsDevice.Viewport.Width / 2 - ln.X / 2,
                                mGame.GraphicsDevice.Viewport.Height / 2 - 100),
                    Color.Yellow);
            }

            mHUDUI.Draw();

            // === Draw Ability Charge % ===
            if (mPlayer.ActiveAbility.GetChargeAmount() > 0 && !mPlayer.IsStunned())
            {
                float amt = mPlayer.ActiveAbility.GetChargeAmount();

                // The charge amount maps onto the nine meter sprites in steps of 12.5, so 0 to
                // 12.4 selects sprite 0, 50 selects sprite 4 and 99.9 selects sprite 8. An amount
                // of exactly 100 gives index 8 only because 100 / 12.5 is 8; anything at or above
                // 112.5 would fall outside the nine sprites.
                int spriteIdx = (int)(amt / 12.5f);
                mAbilityChargeMeterSprites[spriteIdx].Origin = new Vector2(64, 64);
                Vector2 drawAt = new Vector2(mPlayer.GetOverheadEffectPos().X - mWorld.Viewport.Left, mPlayer.GetOverheadEffectPos().Y - 32);

                mAbilityChargeMeterSprites[spriteIdx].Draw(drawAt,
                    SpriteEffects.None,
                    0.75f, 1f);
                int chargeVal = (int) amt;
                // The number block is centred on the player by shifting left by a fixed width
                // scaled by 0.6: 44 pixels when three digits show (100) and 30 when two show. At
                // 100 the shift is (int)(44 * 0.6) = 26, and for other values it is (int)(30 *
                // 0.6) = 18.
                int numDrawPt = (int)mPlayer.GetOverheadEffectPos().X - mWorld.Viewport.Left -
                    (int)( ( (chargeVal==100)?44:30 )*0.6f);
                int drawY = (int)mPlayer.GetOverheadEffectPos().Y - 40;
                int numPlace;
                // The value is split into hundreds, tens and ones, and each digit picks its glyph
                // rectangle from the numbers sheet. For 100 the digits are 1, 0, 0; for 57 they
                // are 0, 5, 7. Each digit must stay between 0 and 9 to index the ten rectangles,
                // which holds while the charge is at most 999.
                numPlace = chargeVal / 100;//First digit
                chargeVal %= 100;//Remove first digit (if applicable)
                
                int numPlace2 = chargeVal / 10;//Second digit
                chargeVal %= 10;//Remove second digit
                
                int numPlace3 = chargeVal;//Third digit (guaranteed to be between 0 and 9)
                int digitGap = 3;

                mAbilityChargeMeterNumbersSprite.SourceRect = mAbilityChargeMeterNumbersRects[numPlace];
                // A leading hundreds digit is drawn only when it is non-zero, so values under 100
                // show two digits. The tens digit is always drawn, so a charge of 7 shows as "07".
                if (numPlace > 0)
                {
                    mAbilityChargeMeterNumbersSprite.Draw(new Vector2(numDrawPt, drawY),
                        SpriteEffects.None, 0.6f);
                    // Each glyph advances the pen by its own source width scaled by 0.6 plus a 3
                    // pixel gap. This keeps the differently sized digits (21 to 30 pixels wide)
                    // evenly spaced.
                    numDrawPt += (int)(mAbilityChargeMeterNumbersRects[numPlace].Width * 0.6f) + digitGap;
                }

                mAbilityChargeMeterNumbersSprite.SourceRect = mAbilityChargeMeterNumbersRects[numPlace2];
                mAbilityChargeMeterNumbersSprite.Draw(new Vector2(numDrawPt, drawY),
                        SpriteEffects.None, 0.6f);
                numDrawPt += (int)(mAbilityChargeMeterNumbersRects[numPlace2].Width * 0.6f) + digitGap;

                mAbilityChargeMeterNumbersSprite.SourceRect = mAbilityChargeMeterNumbersRects[numPlace3];
                mAbilityChargeMeterNumbersSprite.Draw(new Vector2(numDrawPt, drawY),
                        SpriteEffects.None, 0.6f);
                numDrawPt += (int)(mAbilityChargeMeterNumbersRects[numPlace3].Width * 0.6f) + digitGap;    
            }
            // === End Draw Ability Charge % ===

            int idx = 0;
            foreach (StatusMessage curMessage in mStatusMessages)
            {
                if (curMessage != null)
                {
                    Vector2 txtSize = mGame.ArialFont.MeasureString(curMessage.Text);
                    // Messages are centred horizontally, 100 pixels above the bottom of the
                    // title-safe area. Each further slot is drawn 16 pixels higher, so the newest
                    // message (slot 0) sits lowest.
                    mGame.SpriteBatch.DrawString(mGame.ArialFont, curMessage.Text, new Vector2(mGame.GraphicsDevice.Viewport.Width / 2 - txtSize.X / 2,
                        titleSafeRect.Bottom - 100 + idx), curMessage.TextColor);
                    idx -= 16;
                }
            }

            if (mCurSafePointMenu != null && mCurSafePointMenu.IsVisible())
            {
                mCurSafePointMenu.Draw();
            }

            if (mLearnAbilityScreen != null && mLearnAbilityScreen.IsVisible())
            {
                mLearnAbilityScreen.Draw();
            }

            if (mTipOverlay.IsVisible())
            {
                mTipOverlay.Draw();
            }
        }
        /// <summary>
        /// Returns the current menu object (or null if none exists)
        /// </summary>
        public SafePointMenu GetCurSafePointMenu()
        {
            return mCurSafePointMenu;
        }
        /// <summary>
        /// Returns the safe point with the given menu type.
        /// </summary>
        /// <param name="menuType"></param>
        public SafePointMenu GetSafePointMenu(SafePointMenu.SafePointMenuType menuType)
        {
            switch (menuType)
            {
                case SafePointMenu.SafePointMenuType.Powerup:
                    return mPowerupSafePointMenu;
                case SafePointMenu.SafePointMenuType.Offensive:
                    return mOffensiveSafePointMenu;
                case SafePointMenu.SafePointMenuType.Defensive:
                    return mDefensiveSafePointMenu;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns whether or not a safe point menu is currently showing.
        /// </summary>
        /// <returns></returns>
        public bool IsSafePointMenuShowing()
        {
            return mCurSafePointMenu != null && mCurSafePointMenu.IsVisible();
        }
        /// <summary>
        /// Shows the given menu.
        /// </summary>
        /// <param name="menuType"></param>
        public void ShowSafePointMenu(SafePointMenu.SafePointMenuType menuType)
        {
            // Re-showing the current menu type just reopens it. Switching types closes the old
            // menu first, so at most one safe point menu is open.
            if (mCurSafePointMenu != null && mCurSafePointMenu.MenuType == menuType)
            {
                //The menu is the same, so just show it.
                mCurSafePointMenu.ShowMenu();
                return;
            }
            else if(mCurSafePointMenu != null)
            {
                mCurSafePointMenu.CloseMenu(null);
            }
            switch (menuType)
            {
                case SafePointMenu.SafePointMenuType.Powerup:
                    mCurSafePointMenu = mPowerupSafePointMenu;
                    break;
                case SafePointMenu.SafePointMenuType.Offensive:
                    mCurSafePointMenu = mOffensiveSafePointMenu;
                    break;
                case SafePointMenu.SafePointMenuType.Defensive:
                    mCurSafePointMenu = mDefensiveSafePointMenu;
                    break;
            }
            if(mCurSafePointMenu != null){
                mCurSafePointMenu.ShowMenu();
            }
        }
        /// <summary>
        /// Hides the currently-visible safe point menu, if it exists.
        /// </summary>
        public void HideSafePointMenu()
        {
            if (mCurSafePointMenu != null)
            {
                mCurSafePointMenu.CloseMenu(null);
            }
            // The reference is cleared even when no menu existed, so IsSafePointMenuShowing is
            // false afterwards.
            mCurSafePointMenu = null;
        }

        public void ShowLearnAbilityScreen(int screen)
        {
            mLearnAbilityScreen.ShowLearnAbilityScreen(screen);
        }

        public bool IsLearnAbilityScreenVisible()
        {
            return mLearnAbilityScreen != null && mLearnAbilityScreen.IsVisible();
        }
        /// <summary>
        /// Switches the game to the game over state and hands it the player's score.
        /// </summary>
        public void StartVengefulDeathMode()
        {
            // State index 2 is cast to GameOverState and index 3, in GameWon, to GameWonState.
            // These indexes must match the states registered with the game.
            GameOverState state = (GameOverState)mGame.changeState(GameState.GAME_STATE_GAMEOVER);
            state.SetScore(mPlayer.GetScore());
        }
        /// <summary>
        /// Ends the vengeful death mode.  On success the player's health is reset, otherwise the player dies.
        /// </summary>
        /// <param name="success"></param>
        public void EndVengefulDeathMode(bool success = false)
        {
            // The mode is reset before the player and world are notified. A failed end then
            // applies 9999 damage, while success restores full health.
            mGameMode = GAME_MODE_NORMAL;//Set the game back to normal mode
            mPlayer.Invulnerable = false;
            mGame.DesaturatePP.Visible = false;
            // Leaving the mode restores both volumes to their maxima of 1.0, not to the 0.1 music
            // and 0.5 effect volumes set in the constructor.
            SoundManager.Controller.MusicVolume = GameRunningState.MUSIC_MAX_VOLUME;
            SoundManager.Controller.SoundEffectVolume = GameRunningState.SOUNDFX_MAX_VOLUME;
            mPlayer.EndVengefulDeathMode(success);
            mWorld.EndVengefulDeathMode();
            if (success)
            {
                mPlayer.ResetHealth();
            }
            else
            {
                mPlayer.DoDamage(9999);
            }
        }

        /// <summary>
        /// Adds a new message for the status message thing
        /// </summary>
        public void AddStatusMessage(string message, GameTime gameTime)
        {
            AddStatusMessage(message, gameTime, Color.Blue);
        }

        /// <summary>
        /// Adds a new message for the status message thing, with custom color
        /// </summary>
        public void AddStatusMessage(string message, GameTime gameTime, Color color)
        {
            // Status messages form a fixed two-slot stack: the new message goes into slot 0, the
            // previous one moves to slot 1, and whatever was in the last slot is dropped.
            for (int i = mStatusMessages.Length - 1; i > 0; i--)
            {
                mStatusMessages[i] = mStatusMessages[i - 1];
            }
            mStatusMessages[0] = new StatusMessage(message, gameTime.TotalGameTime.TotalSeconds, color);
        }

        /// <summary>
        /// Adds a new message for the status message thing, with a unique mode and custom color. If unique is false, is the same as AddStatusMessage
        /// </summary>
        public void AddStatusMessage(string message, Color color, bool unique)
        {
            bool add = true;
            //If it's unique, make sure it's not a duplicate
            if (unique)
            {
                //Search mPendingStatusMessages
                foreach (StatusMessage curMessage in mPendingStatusMessages)
                {
                    // A message is treated as a duplicate if the same text is either still waiting
                    // in the pending queue or currently on screen. Text is compared ordinally, and
                    // colour is ignored.
                    if (curMessage.Text.Equals(message))
                    {
                        add = false;
                    }
                }
                //Search the message array
                for (int i = 0; i < mStatusMessages.Length; i++)
                {
                    if (mStatusMessages[i] != null && mStatusMessages[i].Text.Equals(message))
                    {
                        add = false;
                    }
                }
            }
            if (add)
            {
                //Create a pending status message (until we get a gameTime value, add it to the queue)
                mPendingStatusMessages.Add(new StatusMessage(message, 0, color));
            }
        }

        /// <summary>
        /// Controls the various status messages that may appear on the screen
        /// </summary>
        private StatusMessage[] mStatusMessages;

        /// <summary>
        /// The queue of all the status messages that yet have to be given appropriate game time to
        /// </summary>
        private List<StatusMessage> mPendingStatusMessages;
        
        /// <summary>
        /// Holds the current game mode.  0 = normal, 1 = paused, 2 = Vengeful Death Mode.
        /// </summary>
        private int mGameMode;

        /// <summary>
        /// Holds the game mode right before the last game mode change
        /// </summary>
        private int mLastGameMode;

        /// <summary>
        /// Holds the game time in seconds when the Player was last updated about his vengeful death mode status
        /// </summary>
        private double mLastVengefulModeUpdate;



        /// <summary>
        /// A boolean indicating if a level is currently being loaded
        /// </summary>
        private bool mIsLoadingLevel;

        /// <summary>
        /// A flag which controls weather the Guide caused the game to pause or if the Start button did.
        /// </summary>
        private bool mPausedByGuide;

        private HUDUI mHUDUI;
        private TipOverlay mTipOverlay;

        /// <summary>
        /// The array of sprites that draws the ability charge meter
        /// </summary>
        private Sprite[] mAbilityChargeMeterSprites;
        private Animation mAbilityChargeMeterAnim;

        /// <summary>
        /// The sprite that has all of the ability charge numbers
        /// </summary>
        private Sprite mAbilityChargeMeterNumbersSprite;

        /// <summary>
        /// Each of the rectangles in the above sheet that contains each number
        /// </summary>
        private Rectangle[] mAbilityChargeMeterNumbersRects;

        /// <summary>
        /// The safe point menu for the powerup
        /// </summary>
        private SafePointMenu mPowerupSafePointMenu;

        /// <summary>
        /// The safe point menu for the offensive abilities
        /// </summary>
        private SafePointMenu mOffensiveSafePointMenu;

        /// <summary>
        /// The safe point menu for the defensive abilities
        /// </summary>
        private SafePointMenu mDefensiveSafePointMenu;

        private LearnAbilityScreen mLearnAbilityScreen;



        /// <summary>
        /// This object is the ControlMap stored on GameRunningState that only the GameRunningState object can modify.  Bindings assigned to this ControlMap should be global game functions like pausing, etc - that the player ControlMap does not
        /// need access to.
        /// </summary>
        private ControlMap mControlMap;

        /// <summary>
        /// A single status message shown on the screen
        /// </summary>
        private class StatusMessage
        {
            public Color TextColor;
            /// <summary>
            /// This is the game time in seconds when the message was added. Pending messages hold 0
            /// until Update re-adds them.
            /// </summary>
            public double SpawnTime;
            public string Text;

            public StatusMessage(string text, double spawnTime, Color textColor)
            {
                Text = text;
                SpawnTime = spawnTime;
                TextColor = textColor;
            }
        }
    }
}
