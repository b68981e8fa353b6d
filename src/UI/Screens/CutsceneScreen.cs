using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Life_After_Death_Windows_Client;

using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    /// <summary>
    /// Shows numbered still images one per key press; Enter/A advances and Escape/B exits. Both
    /// paths notify the exit callback.
    /// </summary>
    public class CutsceneScreen : GameScreen
    {
        /* Duration of a cutscene. */
        public static float CUTSCENE_DURATION = 5f;

        /* Frame counts of cutscenes: the closing cutscene has closing_1..closing_4. */
        public enum CUTSCENE_ACTIONS { SCENE_ClosingCutsceneCenter = 4 }

        /* Delegates for handling after the cutscene has ended. */
        public delegate void CutsceneHandlerDelegate(CutsceneScreen cutscene);

        /* Our input manager for our cutscenes */
        private InputManager gameInputManager;

        /* Our control map for our cutscenes */
        private ControlMap mControlMap;

        /* Cutscene image content. */
        private Texture2D mCreditsTexture;

        /* Reference to the main menu state manager. */
        private MainMenuState mStateManager;

        private string mCutsceneName;

        private int mNumFrames;

        private int mCurFrame;

        private bool mRunning;

        /* Have we set our cutscenes? */
        private bool mCutscenesLoaded;

        private double mLastUpdate;

        private Texture2D[] mCutsceneTextures;

        private Texture2D mCutsceneProceedTexture;

        /* Method pointer to notify after the cutscene has ended. */
        public CutsceneHandlerDelegate mExitCutsceneHandlerCallback;

        public CutsceneScreen(InputManager manager, MainMenuState givenStateManager, string cutsceneName, int numFrames, CutsceneHandlerDelegate exitCutsceneHandler)
        {
            gameInputManager = manager;
            mControlMap = new ControlMap();
            mStateManager = givenStateManager;

            mCutsceneName = cutsceneName;
            mNumFrames = numFrames;
            mCurFrame = 0;
            mRunning = false;
            mCutscenesLoaded = false;

            mExitCutsceneHandlerCallback = exitCutsceneHandler;

            /* Create control map bindings. */
            ControlMap.ControlMapEntry nextCutsceneBinding = new ControlMap.ControlMapEntry("NextCutscene", Buttons.A, Keys.Enter);
            ControlMap.ControlMapEntry exitCutsceneBinding = new ControlMap.ControlMapEntry("ExitCutscene", Buttons.B, Keys.Escape);

            nextCutsceneBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, new ControlMap.ControlMapHandlerDelegate(NextCutsceneHandler));
            exitCutsceneBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, new ControlMap.ControlMapHandlerDelegate(ExitCutsceneHandler));

            mControlMap.AddBinding(nextCutsceneBinding);
            mControlMap.AddBinding(exitCutsceneBinding);
        }

        /* Handler for when the player progresses the currents cutscene. */
        public void NextCutsceneHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (eventType == ControlMap.ControlMapEntry.HandlerType.Pressed)
            {
                nextCutscene();
            }
        }

         /* Handler for when the player exits the currents cutscene. */
        public void ExitCutsceneHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (eventType == ControlMap.ControlMapEntry.HandlerType.Pressed)
            {
                /* Notify the start state that the cutscene has ended. */
                Stop();
                // Stop comes before the callback so the screen is no longer running while the
                // callback executes.
                mExitCutsceneHandlerCallback(this);
            }
        }

        /* Steps to the next frame of the cutscene and
         * notifies the callback when the last frame
         * has been passed.
         */
        private void nextCutscene()
        {
            // Input is ignored until Start is called and after the cutscene ends, so an extra
            // press on the last frame cannot fire the callback a second time.
            if (!mRunning)
            {
                return;
            }

            mCurFrame++;
            mLastUpdate = 0.0f;

            if (mCurFrame >= mNumFrames)
            {
                // The frame is clamped to the last valid index so Draw does not index past the
                // array after the final frame.
                mCurFrame = mNumFrames - 1;
                mRunning = false;
                mExitCutsceneHandlerCallback(this);
            }
        }

        /* Starts the cutscene. */
        public void Start()
        {
            mRunning = true;
            mCurFrame = 0;
            mLastUpdate = 0.0f;
        }

        /* Stops the cutscene. */
        public void Stop()
        {
            mRunning = false;
        }

        /* Loads the textures for the frames of this cutscene,
         * only once.
         */
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            // Loading only once keeps repeated LoadContent calls from rebuilding the texture
            // array.
            if(!mCutscenesLoaded)
            {
                /* Get the proceed texture. */
                mCutsceneProceedTexture = content.Load<Texture2D>(@"Sprites\UI\Screens\Cutscenes\proceed");

                /* Load the cutscene textures.
                 * Cutscenes are inputted as textures in the form
                 * cutsceneName_i where i=1:numFrames.
                 */
                mCutsceneTextures = new Texture2D[mNumFrames];
                // Content names are numbered from 1. For example, name "intro" with 3 frames loads
                // intro_1, intro_2 and intro_3.
                for (int i = 0; i < mCutsceneTextures.Length; i++)
                {
                    mCutsceneTextures[i] = content.Load<Texture2D>(
                        @"Sprites\UI\Screens\Cutscenes\" + mCutsceneName +
                        "_" + (i + 1));
                }
                mCutscenesLoaded = true;
            }

        }

        /* Handles the input of the cutscene while the screen is active. */
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (screenState == ScreenState.Active)
            {
                /* Update our control mapping scheme. */
                mControlMap.HandleInput(gameInputManager, gameTime);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /* Draws a black background, the current cutscene frame and the proceed button */
        public override void Draw(GameTime gameTime)
        {
            /* Draw a black rectangle the size of the screen */
            RectangleShape backgroundRect = new RectangleShape(LADGame.Game.GraphicsDevice.Viewport.Bounds, Color.Black, LADGame.Game);
            backgroundRect.Draw();

            /* Get the title-safe rectangle of the current screen */
            Rectangle TitleSafeArea = LADGame.Game.TitleSafeArea;

            /* Draw the cutscene using the title safe rectangle */
            this.ScreenManager.SpriteBatch.Draw(mCutsceneTextures[mCurFrame], TitleSafeArea, new Color(255, 255, 255));

            /* Draw the proceed text button at the bottom right of the screen */
            float scale = 0.85f;
            // The 256 x 64 proceed image is scaled by 0.85 to 217 x 54 and anchored to the
            // bottom-right corner of the safe area.
            Rectangle proceedRect = new Rectangle(TitleSafeArea.Right - (int)(256 * scale), TitleSafeArea.Bottom - (int)(64 * scale),
                                                 (int)(256 * scale), (int)(64 * scale));
            this.ScreenManager.SpriteBatch.Draw(mCutsceneProceedTexture, proceedRect, new Color(255, 255, 255));

            // While the screen is transitioning, the back buffer is faded to black according to
            // the transition alpha.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }

            base.Draw(gameTime);
        }
    }
}
