/*
 * Runs the game: it owns the graphics device, the shared SpriteBatch and fonts, the input manager,
 * the screen manager and the four game states, and routes each frame's Update and Draw to the
 * current state. At start a splash component plays. When it finishes, content for every state is
 * loaded on a thread-pool thread while a loading screen is drawn, after which the screen manager
 * is enabled and the main menu becomes current. It also clamps a gameplay speed value and drives a
 * timed camera shake that offsets all sprite drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class LADGame : Microsoft.Xna.Framework.Game
    {
        public Rectangle TitleSafeArea
        {
            get;
            set;
        }

        /// <summary>
        /// Bounds applied by the mGameSpeed setter.
        /// </summary>
        private const float MAX_GAMEPLAY_SPEED = 5.0f;
        private const float MIN_GAMEPLAY_SPEED = 0.001f;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        public ScreenManager screenManager;

        private float mGameplaySpeed;

        private InputManager mInputManager;

        /// <summary>
        /// Indexed by the GameState constants; changeState looks states up here, so a constant
        /// outside 0 to 3 throws IndexOutOfRangeException.
        /// </summary>
        private GameState[] mGameStates; // Game State indexes can be found in gamestates.cs
        private GameState mCurGameState; // The current state of the game

        public SpriteFont ArialFont;
        public SpriteFont XBoxControllerFont;
        public SpriteFont MinstrelPosterTwoFont;
        public SpriteFont MinstrelPosterTwoFont_28pt;
        public SpriteFont MinstrelPosterTwoFont_18pt;
        
        public Shaders.BloomComponent BloomPP { get; private set; }
        public Shaders.DesaturateComponent DesaturatePP { get; private set; }


        /// <summary>
        /// Set once, on the first Update after the splash ends, so the loading branch runs only
        /// once.
        /// </summary>
        private bool mSplashDone = false;
        private SplashAnimation.PowSplash mSplash = null;
        private Sprite mLoadingScreenSprite = null;
        /// <summary>
        /// True while the background load runs; during that time Update skips the current state and
        /// Draw shows the loading screen.
        /// </summary>
        private bool mIsLoading = false;

        /// <summary>
        /// Shake state: mCameraShakeStart stays 0.0 until the first Update after StartCameraShake
        /// records the real start time.
        /// </summary>
        private bool mCameraShaking = false;
        private double mCameraShakeDuration = 0.0;
        private double mCameraShakeStart = 0.0;
        private int mCameraShakeAmt = 0;

        public Random RandomNumber;

        public static LADGame Game;

        public LADGame()
        {
            this.graphics = new GraphicsDeviceManager(this);
            // No multisampling: the software GL under Xvfb offers no multisampled visual, and the
            // device cannot be created when one is asked for.
            this.graphics.PreferMultiSampling = false;
            
            Content.RootDirectory = "Content";
            this.RandomNumber = new Random();
            // Other classes, such as effects and world objects, reach the game through this static
            // field, so it must be set before they are created.
            LADGame.Game = this;
            SoundManager.Controller.SoundEnabled = true;
        }

        public GameState CurGameState
        {
            get { return this.mCurGameState; }
        }

        /// <summary>
        /// The setter clamps: assigning 10 stores 5.0, and assigning 0 or a negative value stores
        /// 0.001.
        /// </summary>
        public float mGameSpeed
        {
            get { return mGameplaySpeed; }
            set { 
                mGameplaySpeed = value;
                if (mGameplaySpeed < MIN_GAMEPLAY_SPEED)
                    mGameplaySpeed = MIN_GAMEPLAY_SPEED;
                if (mGameplaySpeed > MAX_GAMEPLAY_SPEED)
                    mGameplaySpeed = MAX_GAMEPLAY_SPEED;
            }
        }

        public InputManager getInputManager()
        {
            return mInputManager;
        }

        public GameState getCurGameState()
        {
            return mCurGameState;
        }

        public GameState[] GameStates
        {
            get { return mGameStates; }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // ApplyChanges must run before the viewport is read, so that TitleSafeArea reflects
            // the 1280x720 back buffer.
            this.graphics.PreferredBackBufferWidth = 1280;
            this.graphics.PreferredBackBufferHeight = 720;
            this.graphics.ApplyChanges();
            this.TitleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            

            mGameSpeed = 1.0f;

            mInputManager = new InputManager();

            mSplash = new SplashAnimation.PowSplash(this);
            Components.Add(mSplash);

            
            screenManager = new ScreenManager(this, mInputManager);
            // Kept disabled and hidden until content has loaded; Update enables it afterwards.
            screenManager.Enabled = false;
            screenManager.Visible = false;
            this.IsMouseVisible = true;
            Components.Add(screenManager);

            // All four states are built here but load their content later, in the background load
            // started by Update.
            mGameStates = new GameState[4];
            mGameStates[GameState.GAME_STATE_MAINMENU] = new MainMenuState(this);
            mGameStates[GameState.GAME_STATE_RUNNING] = new GameRunningState(this);
            mGameStates[GameState.GAME_STATE_GAMEOVER] = new GameOverState(this);
            mGameStates[GameState.GAME_STATE_WON] = new GameWonState(this);

            Components.Add(new GamerServicesComponent(this));
            DesaturatePP = new Shaders.DesaturateComponent(this);
            DesaturatePP.Intensity = 128;
            DesaturatePP.Visible = false;
            // DesaturatePP is not added to Components, so base.Initialize does not initialize it
            // and this explicit call is needed.
            DesaturatePP.Initialize();
            base.Initialize();
            
        }       
        
        /// <summary>
        /// First plays the game-over sound and pauses music, or switches to the menu music, and
        /// then swaps the current state. When reset is true, the new state's Reset runs before the
        /// state is returned.
        /// </summary>
        public GameState changeState(int newState, bool reset)
        {
            switch (newState)
            {
                case GameState.GAME_STATE_GAMEOVER:
                    SoundManager.Controller.PlaySound("gameover");
                    SoundManager.Controller.PauseMusic();
                    break;
                case GameState.GAME_STATE_MAINMENU:
                    SoundManager.Controller.ChangeMusic("The Airhunter-allpowerallthetimeeee");
                    break;
                default:
                    break;
            }
            mCurGameState = mGameStates[newState];

            if (reset)
                mCurGameState.Reset();

            return mCurGameState;
        }

        public GameState changeState(int newState)
        {
            return changeState(newState, true);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            this.spriteBatch = new SpriteBatch(GraphicsDevice);

            mLoadingScreenSprite = new Sprite(Content.Load<Texture2D>("Sprites\\UI\\Screens\\LoadingScreen"), this.spriteBatch);

            ArialFont = this.Content.Load<SpriteFont>("Fonts\\Arial");
            XBoxControllerFont = this.Content.Load<SpriteFont>("Sprites\\Fonts\\xboxControllerSpriteFont");
            MinstrelPosterTwoFont_28pt = this.Content.Load<SpriteFont>("Fonts\\MinstrelPoster2_28pt");
            MinstrelPosterTwoFont_18pt = this.Content.Load<SpriteFont>("Fonts\\MinstrelPoster2_18pt");
            MinstrelPosterTwoFont = MinstrelPosterTwoFont_28pt;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public void StopCameraShake()
        {
            this.mCameraShaking = false;
            this.mCameraShakeDuration = 0.0;
            this.mCameraShakeStart = 0.0;
            this.mCameraShakeAmt = 0;
        }

        public void StartCameraShake(double duration, int amt)
        {
            // Clearing first discards any shake already running, so a new call restarts the timing
            // rather than extending it.
            StopCameraShake();
            this.mCameraShaking = true;
            this.mCameraShakeDuration = duration;
            this.mCameraShakeStart = 0.0;
            this.mCameraShakeAmt = amt;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            mInputManager.Update(gameTime);
            SoundManager.Controller.Update(gameTime);
            GameRunningState runningState = (GameRunningState)mGameStates[GameState.GAME_STATE_RUNNING];
            // Everything in this block waits for the splash component to finish; until then, music
            // is paused each frame.
            if (mSplash == null || mSplash.isFinished) 
            {
                if (!mSplashDone)
                {
                    mSplashDone = true;
                    if (!runningState.IsFullyLoaded)
                    {
                        mIsLoading = true;
                        // Loading runs off the main thread so the loading screen keeps drawing.
                        // Its steps end by enabling the screen manager, making the main menu
                        // current and clearing mIsLoading, which lets Update and Draw use the
                        // current state.
                        System.Threading.ThreadPool.QueueUserWorkItem((state) =>
                        {
                            SoundManager.Controller.Load(Content);
                            mGameStates[GameState.GAME_STATE_MAINMENU].LoadContent();
                            mGameStates[GameState.GAME_STATE_RUNNING].LoadContent();
                            mGameStates[GameState.GAME_STATE_GAMEOVER].LoadContent();
                            mGameStates[GameState.GAME_STATE_WON].LoadContent();
                            runningState.LoadGameContent();

                            screenManager.Enabled = true;
                            screenManager.Visible = true;
                            changeState(GameState.GAME_STATE_MAINMENU);

                            SoundManager.Controller.PlayMusic();
                            mIsLoading = false;
                        });
                    }
                    else
                    {
                        // Content is already loaded, so the screen manager is only re-enabled and
                        // music resumed.
                        screenManager.Enabled = true;
                        screenManager.Visible = true;
                        SoundManager.Controller.PlayMusic();

                    }
                    
                }

                if (mCameraShaking)
                {
                    if (this.mCameraShakeStart == 0.0)
                    {
                        this.mCameraShakeStart = gameTime.TotalGameTime.TotalSeconds;
                    }
                    else if ((gameTime.TotalGameTime.TotalSeconds - this.mCameraShakeDuration) >= this.mCameraShakeStart)
                    {
                        StopCameraShake();
                    }
                }

                // The current state only updates after loading has finished, and by then
                // changeState has already set it.
                if (!mIsLoading && runningState.IsFullyLoaded)
                {
                    mCurGameState.Update(gameTime);
                }
            }
            else
            {
                SoundManager.Controller.PauseMusic();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            GameRunningState runningState = (GameRunningState)mGameStates[GameState.GAME_STATE_RUNNING];
            
            Shaders.PostProcessShader.BeginDraw(this);
            if (mCameraShaking)
            {
                // Each frame the offset is amt on each axis with a random sign, so amt 4 gives one
                // of (4,4), (-4,4), (4,-4) or (-4,-4), which makes the picture jitter.
                Vector3 cameraOffset = new Vector3(mCameraShakeAmt, mCameraShakeAmt, 0);

                if (RandomNumber.Next(0, 2) == 1)
                    cameraOffset.X = cameraOffset.X * -1;
                if (RandomNumber.Next(0, 2) == 1)
                    cameraOffset.Y = cameraOffset.Y * -1;
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null,
                                        Matrix.CreateTranslation(cameraOffset));
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            }
            if (mSplash == null || mSplash.isFinished)
            {
                // The state is drawn only after splash and loading are both done; the loading
                // screen below is drawn while mIsLoading is set.
                if (mSplashDone && !mIsLoading && runningState.IsFullyLoaded)
                {
                    mCurGameState.Draw();
                }
            }
            if (mIsLoading)
                DrawLoadingScreen();

            // Registered components draw here, before the SpriteBatch is ended and before the
            // post-process step is applied.
            base.Draw(gameTime);
            this.spriteBatch.End();
            Shaders.PostProcessShader.Apply(this);
        }

        public void ToggleSimulatedTitleSafeArea()
        {
            // When the stored area spans the full viewport width, it is replaced by a rectangle
            // inset 128 px at the sides and 72 px at top and bottom, which on 1280x720 is 80% of
            // each dimension; otherwise it returns to the device's own title-safe area.
            if (TitleSafeArea.Width != GraphicsDevice.Viewport.Width)
                TitleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            else
                TitleSafeArea = new Rectangle(128, 72, 1024, 576);
        }

        private void DrawLoadingScreen()
        {
            GraphicsDevice.Clear(Color.Black);
            // The loading image is stretched over the whole viewport.
            Rectangle screenRect = GraphicsDevice.Viewport.Bounds;
            mLoadingScreenSprite.Draw(screenRect);
        }
    }
}
