using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    /// <summary>
    /// This screen shows the loading screen to the user.
    /// </summary>
    public class LoadLevelScreen : GameScreen
    {
        /// <summary>
        /// LoadLevelScreen Constructor, iniitalizes screen...
        /// </summary>
        /// <param name="manager">InputManager, the inputmanager that our game uses to handle bindings, etc...</param>
        /// <param name="givenStateManager">The stateManager that we came from, so we can pull up any detail required.</param>
        public LoadLevelScreen(InputManager manager, MainMenuState givenStateManager)
        {
            gameInputManager = manager;
            mControlMap = new ControlMap();
            mStateManager = givenStateManager;
            
        }

        /// <summary>
        /// Our custom exit screen handler for this screen. Hides this screen back over the
        /// MainMenuState Screen and returns to showing it.
        /// </summary>
        /// <param name="binding">The binding found in the ControlMapEntry Class.</param>
        /// <param name="eventType">The eventType of the event that caused this function to be called.</param>
        /// <param name="gameTime">The current running GameTime of the application.</param>
        public void ExitScreenHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {

            if (eventType == ControlMap.ControlMapEntry.HandlerType.Pressed)
            {
                mStateManager.ExitHelpHandler();
            }
        }


        /// <summary>
        /// Loads the content for the background..
        /// </summary>
        public override void LoadContent()
        {
            // Get the game's content manager
            ContentManager content = this.ScreenManager.Game.Content;

            // load up the texture to be used...
            mLoadTexture = content.Load<Texture2D>("Sprites\\UI\\Screens\\LoadingScreen");
        }

        /// <summary>
        /// Update the logic for this screen, handling input while active before the standard update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            // Input is read only once the fade-in has finished, not while the screen is
            // transitioning.
            if (screenState == ScreenState.Active)
            {
                mControlMap.HandleInput(gameInputManager, gameTime);
            }

            // Update the standard stuff.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Simply draws the screen to the screen manager...
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            // get our title safe area.
            Rectangle titleSafeArea = LADGame.Game.TitleSafeArea;


            // Get our spritebatch and draw full screen...
            this.ScreenManager.SpriteBatch.Draw(mLoadTexture, titleSafeArea, new Color(255,255,255));

            // Now draw the fading background if we're fading...
            if (TransitionPosition > 0)
                this.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);


            base.Draw(gameTime);
        }

        #region Fields
        /// <summary>
        /// Our inputmanager for handling generic input for xbox and pc.
        /// </summary>
        InputManager gameInputManager;
        /// <summary>
        /// Our controlmap that binds everything in the game in one singular controlmap.
        /// Unbinds keys, lets for remapping, and controlmaps are seperate per character.
        /// </summary>
        ControlMap mControlMap;
        /// <summary>
        /// The texture for the background of the screen..
        /// </summary>
        Texture2D mLoadTexture;
        /// <summary>
        /// The StateManager who we are running this generic info from...
        /// </summary>
        MainMenuState mStateManager;
        #endregion
        
    }
}
