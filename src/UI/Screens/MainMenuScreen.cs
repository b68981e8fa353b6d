using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;
using SpriteSheetRuntime;
using System.Diagnostics;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    /// <summary>
    /// Main menu: Play Game, Credits, Help/Controls and Exit. Moves to other states go through the
    /// MainMenuState passed in, not through the screen stack.
    /// </summary>
    public class MainMenuScreen : MenuScreen
    {
        #region Constants
        public const int MENU_INDEX_START_GAME = 0;
        public const int MENU_INDEX_OPTIONS = 1;
        public const int MENU_INDEX_EXIT = 2;
        #endregion
        #region Member Variables

        InputManager gameInputManager;

        ControlMap mControlMap;

        /// <summary>
        /// Texture which will draw the main menu background.
        /// </summary>
        Texture2D mMainMenuTexture;

        /// <summary>
        /// Interacts with the state manager to control the flow from state to state.
        /// </summary>
        MainMenuState mStateManager;

        public enum MainMenuItemSelections {
            SelectionPlayGame = 0,
            SelectionOptions = 1,
            SelectionTutorial = 2,
            SelectionExit = 3
        }
        #endregion

        /// <summary>
        /// The base menu is titled "Main Menu" and scrolls vertically, so entries are stacked top
        /// to bottom in the order they are added.
        /// </summary>
        public MainMenuScreen (InputManager manager, MainMenuState givenStateManager) : base("Main Menu", MenuScreen.MenuScrollDirection.MenuScrollVertical)
        {
            gameInputManager = manager;
            mControlMap = new ControlMap();
            mStateManager = givenStateManager;
            
          
            MenuEntry playGameMenuEntry = new MenuEntry("Play Game");
            MenuEntry creditsMenuEntry = new MenuEntry("Credits");
            MenuEntry optionsMenuEntry = new MenuEntry("Options");
            MenuEntry tutorialMenuEntry = new MenuEntry("Help/Controls");
            MenuEntry exitMenuEntry = new MenuEntry("Exit");

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            tutorialMenuEntry.Selected += HelpMenuEntrySelected;
            // Exit is wired to OnCancel, so choosing Exit and pressing cancel both end up in the
            // OnCancel override below.
            exitMenuEntry.Selected += OnCancel;

            // The order of these Add calls sets the on-screen order and the selection index: Play
            // Game 0, Credits 1, Help/Controls 2, Exit 3.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(creditsMenuEntry); 
            MenuEntries.Add(tutorialMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            // Each binding pairs one gamepad button with one keyboard key under a single name, so
            // either device triggers the same handler.
            ControlMap.ControlMapEntry controlsMenuMoveLeftBinding = 
                new ControlMap.ControlMapEntry(
                    "MenuMoveLeft", Buttons.DPadLeft, Keys.Left
                );
            ControlMap.ControlMapEntry controlsMenuMoveRightBinding = 
                new ControlMap.ControlMapEntry(
                    "MenuMoveRight", Buttons.DPadRight, Keys.Right
                );
            ControlMap.ControlMapEntry controlsMenuSelectBinding = 
                new ControlMap.ControlMapEntry(
                    "MenuSelect", Buttons.Start, Keys.Enter
                );

            // Handlers are attached for the Pressed event only, so holding a button does not fire
            // them again.
            controlsMenuMoveLeftBinding.AddHandler(
                ControlMap.ControlMapEntry.HandlerType.Pressed, MenuLeftHandler
            );
            controlsMenuMoveRightBinding.AddHandler(
                ControlMap.ControlMapEntry.HandlerType.Pressed, MenuRightHandler
            );
            controlsMenuSelectBinding.AddHandler(
                ControlMap.ControlMapEntry.HandlerType.Pressed, MenuSelectHandler
            );

            mControlMap.AddBinding(controlsMenuMoveLeftBinding);
            mControlMap.AddBinding(controlsMenuMoveRightBinding);
            mControlMap.AddBinding(controlsMenuSelectBinding);

            mMenuMoveSound = "Main Menu select Switch";

        }

        public void MenuLeftHandler(ControlMap.ControlMapEntry binding, 
            ControlMap.ControlMapEntry.HandlerType eventType
            ,GameTime gameTime){
        }

        public void MenuRightHandler(ControlMap.ControlMapEntry binding, 
            ControlMap.ControlMapEntry.HandlerType eventType
            ,GameTime gameTime){
        }

        public void MenuSelectHandler(ControlMap.ControlMapEntry binding, 
            ControlMap.ControlMapEntry.HandlerType eventType
            ,GameTime gameTime){
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            //load in the texture for the main menu
            #region Image Load In

            //set up a texture for the main menu
            mMainMenuTexture = content.Load<Texture2D>("Sprites\\UI\\Screens\\" + "BOTSTOPPER_TITLE");

            #endregion

            

        } // end LoadContent

        #region MENU HANDLERS


        private void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // ExitScreen starts this menu's transition off before the state manager switches to
            // play, so the menu fades out rather than being cut.
            ExitScreen();
            mStateManager.StartGameHandler();
            SoundManager.Controller.PlaySound("select start");       
        }

        private void CreditsMenuEntrySelected (object sender, PlayerIndexEventArgs e)
        {
            // Credits, help and quit are all left to the state manager; this screen does not push
            // those screens itself.
            mStateManager.ShowCreditsHandler();
        }

        private void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            
            // AddScreen keeps one screen per type, so selecting this again replaces the existing
            // options screen instead of stacking a second one.
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }
        private void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            mStateManager.ShowHelpHandler();
        }
        #endregion

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            // The control map is polled on every update, whether or not another screen has focus,
            // because this call is not gated on otherScreenHasFocus.
            mControlMap.HandleInput(gameInputManager,gameTime);
            base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);
        } // end Update

        
        
        /// <summary>
        /// Draws the main menu screen, by drawing the background, and then the main menu items.
        /// </summary>

        /// <param name="gameTime">Game time value for this draw cycle.</param>
        public override void Draw(GameTime gameTime)
        {
            //set up the viewport since this is a full screen menu
            Viewport screenViewport = LADGame.Game.GraphicsDevice.Viewport;
            
            //set up a rectangle to draw the background black box for the screen
            RectangleShape mRectScreenArea = new RectangleShape(
                screenViewport.Bounds,
                Color.Black, LADGame.Game );

            //draw the rectangle
            mRectScreenArea.Draw();


            
            

            //draw the background for the main menu image
            Rectangle backgroundRectangle = LADGame.Game.GraphicsDevice.Viewport.Bounds;
            //draw the main menu background
            this.ScreenManager.SpriteBatch.Draw(
                mMainMenuTexture,
                backgroundRectangle, new Color(255,255,255));

            //if we are transitioning from one screen to another
            if(TransitionPosition > 0)
            {
                //star fading to black using the transition alpha to control the effect
                this.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
                    
            
            // Menu entries are drawn after the background and the fade overlay, so the overlay
            // does not darken them. The overlay alpha is 255 - TransitionAlpha, for example 55
            // when TransitionAlpha is 200.
            base.Draw(gameTime);
        } // end Draw

        //when the main menu screen is canceled
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Cancel does not exit the game here; the state manager decides how quitting is
            // offered.
            mStateManager.ShowQuitGameHandler();
           
        } // end OnCancel

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box. This exits the game.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {

            // This ends the whole game, not just this screen.
            ScreenManager.Game.Exit() ;
        } // end ConfirmExitMessageBoxAccepted

    } // end MainMenuScreen
} // end Namespace
