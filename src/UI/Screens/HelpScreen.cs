/*
 * Shows a series of full-screen help pages, one at a time. Enter or A, and Escape or Start, all
 * advance to the next page through the same handler. Stepping past the last page leaves the
 * screen: by ExitScreen when opened in game, or through the menu state manager when opened from
 * the menu. LoadContent loads one texture per page plus a proceed prompt. Draw blacks out the
 * viewport, draws the current page in the title-safe area and places the prompt in its
 * bottom-right corner, scaled to match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace Life_After_Death_Windows_Client.UI.Screens
{
    public class HelpScreen : GameScreen
    {
        InputManager gameInputManager;
        ControlMap mControlMap;
        private Texture2D[] mHelpTextures;
        private Texture2D mHelpProceedTexture;
        private MainMenuState mStateManager;
        private bool mIsInGame;
        private int mNumFrames;
        private int mCurFrame;
        private string mHelpScreenName;
        
        #region Initialization

        /// <summary>
        /// Menu mode: leaving goes through givenStateManager.ExitHelpHandler, so the state manager
        /// must not be null here.
        /// </summary>
        public HelpScreen(InputManager manager, MainMenuState givenStateManager)
        {
            gameInputManager = manager;
            mStateManager = givenStateManager;
            mIsInGame = false;
            init();
        }

        /// <summary>
        /// In-game mode: there is no state manager, and leaving calls ExitScreen.
        /// </summary>
        public HelpScreen(InputManager inputManager)
        {
            gameInputManager = inputManager;
            mStateManager = null;
            mIsInGame = true;
            init();
        }

        private void init()
        {
            // Sets both how many page textures LoadContent loads and where nextHelpScreen stops.
            mNumFrames = 4;
            mCurFrame = 0;
            mHelpScreenName = "HelpControls";
            mControlMap = new ControlMap();
            // Neither binding exits directly. Both call ExitScreenHandler, which only advances one
            // page.
            ControlMap.ControlMapEntry cBinding = new ControlMap.ControlMapEntry("ScreenExit", Buttons.A, Keys.Enter);
            ControlMap.ControlMapEntry cBinding2 = new ControlMap.ControlMapEntry("ScreenExit2", Buttons.Start, Keys.Escape);
            cBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, new ControlMap.ControlMapHandlerDelegate(ExitScreenHandler));
            cBinding2.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, new ControlMap.ControlMapHandlerDelegate(ExitScreenHandler));
            mControlMap.AddBinding(cBinding);
            mControlMap.AddBinding(cBinding2);
        }

        #endregion
        
        #region General Handling

        /// <summary>
        /// Lets a reused screen start again from the first page.
        /// </summary>
        public void ResetHelpScreenFrame()
        {
            mCurFrame = 0;
        }

        #endregion

        #region Handlers
        public void ExitScreenHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (eventType == ControlMap.ControlMapEntry.HandlerType.Pressed)
            {
                nextHelpScreen();
            }
        }

        public void DoExitScreen()
        {
            if (mIsInGame)
            {
                this.ExitScreen();
            }
            else
            {
                mStateManager.ExitHelpHandler();
            }
        }
        #endregion

        private void nextHelpScreen()
        {
            // The index is put back on the last page before leaving, so Draw still finds a texture
            // during the exit transition. With 4 pages, a press on the last page (index 3) moves
            // to 4, which is reset to 3, and the screen exits.
            mCurFrame++;
            if (mCurFrame >= mNumFrames)
            {
                mCurFrame = mNumFrames - 1;
                DoExitScreen();
            }
        }

        #region Content

        /// <summary>
        /// Load the help page textures and the proceed prompt.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            mHelpProceedTexture = content.Load<Texture2D>(@"Sprites\UI\Screens\Cutscenes\proceed");
            mHelpTextures = new Texture2D[mNumFrames];
            for (int i = 0; i < mHelpTextures.Length; i++)
            {
                // Page i is loaded from "Sprites\UI\Screens\HelpControls_" plus i + 1, so the four
                // pages are numbered 1 to 4.
                mHelpTextures[i] = content.Load<Texture2D>(@"Sprites\UI\Screens\" + mHelpScreenName + "_" + (i + 1));
            }
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Look up inputs for the active player profile.
            if (screenState == ScreenState.Active)
            {
                // Input is read only while the screen is active, so presses during transitions are
                // ignored.
                mControlMap.HandleInput(gameInputManager, gameTime);
            }
            
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = LADGame.Game.GraphicsDevice.Viewport;
            RectangleShape rectShape = new RectangleShape(viewport.Bounds, Color.Black, LADGame.Game);
            rectShape.Draw();
            Rectangle titleSafeRect = LADGame.Game.TitleSafeArea;
            this.ScreenManager.SpriteBatch.Draw(mHelpTextures[mCurFrame], titleSafeRect, new Color(255, 255, 255));
            // The prompt is laid out for a 256x64 area and shrunk by the title-safe area's share
            // of the viewport. For example, a 1152-wide safe area in a 1280-wide viewport gives an
            // xfactor of 0.9, so the prompt is 230 pixels wide.
            float xfactor = (float)titleSafeRect.Width / (float)(LADGame.Game.GraphicsDevice.Viewport.Width);
            float yfactor = (float)titleSafeRect.Height / (float)(LADGame.Game.GraphicsDevice.Viewport.Height);
            Rectangle proceedTexRect;
            proceedTexRect = new Rectangle(titleSafeRect.Right - (int)(256 * xfactor),
                                            titleSafeRect.Bottom - (int)(64 * yfactor),
                                            (int)(256 * xfactor), (int)(64 * yfactor));
            this.ScreenManager.SpriteBatch.Draw(mHelpProceedTexture, proceedTexRect, new Color(255, 255, 255));

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
            {
                // The black overlay grows as TransitionAlpha falls from 255.
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }

            base.Draw(gameTime);
        }

        #endregion

    }
}
