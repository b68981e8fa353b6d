using System.Collections.Generic;
using Life_After_Death_Windows_Client.UI.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and automatically routes input to the
    /// topmost active screen.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {

        #region Member Variables

        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed manager.
        /// </summary>
        public static ScreenManager Instance;

        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Per-frame working copy of the stack, so screens added or removed during an update do not
        /// disturb the update loop.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        
        InputState input;

        public static Texture2D TextureBlank;

        bool isInitialized;

        bool traceEnabled;

        public static GameTime GameTimeFromLastUpdate;

        #endregion

        #region Properties
        /// <summary>
        /// A default SpriteBatch shared by all the screens. This saves
        /// each screen having to bother creating their own local instance.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            // Casts Game to LADGame, so this throws InvalidCastException if the manager is hosted
            // by another Game type.
            get { return ((LADGame)Game).SpriteBatch; }
        }
        
        /// <summary>
        /// A default font shared by all the screens. This saves
        /// each screen having to bother loading their own local copy.
        /// </summary>
        public SpriteFont Font
        {
            get { return ((LADGame)Game).MinstrelPosterTwoFont; }
        }

        /// <summary>
        /// If true, the manager is flagged for tracing the list of screens.
        /// </summary>
        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }
        #endregion

        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game, InputManager givenInputManager)
            : base(game)
        {
           
            ScreenManager.Instance = this;
            input = new InputState(givenInputManager);
        }


        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            traceEnabled = true;
            // From here on AddScreen loads a screen's content at once; screens added earlier load
            // it in LoadContent instead.
            isInitialized = true;
        }


        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;
            
            // Static so FadeBackBufferToBlack and other screens can share it; it must be loaded
            // before any fade is drawn.
            TextureBlank = content.Load<Texture2D>(@"Sprites\UI\Menus\blank");

            // Tell each of the screens to load their content.
            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }

        }


        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Kept statically for code that needs the frame time but has no GameTime parameter.
            GameTimeFromLastUpdate = gameTime;

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            foreach (GameScreen screen in screens)
                screensToUpdate.Add(screen);

            // When the game window is inactive, no screen gets input this frame.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                // The last list item is the topmost screen, so screens are updated from the top of
                // the stack down.
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Screens that are transitioning off or hidden neither take input nor cover the
                // screens below them.
                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        // Only the topmost active screen handles input; every screen below it is
                        // told another screen has focus.
                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        /// <summary>
        /// Collects the names of all the screens, for debugging.
        /// </summary>
        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
        } // TraceScreens

        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draws in list order, bottom first, so screens added later appear over earlier ones.
            // Hidden screens are skipped.
            foreach (GameScreen screen in screens)
                if (screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);

        }

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {

            //before you add a new screen, make sure it doesn't already exist in the stack
            GameScreen matchedScreen = null;
            // Only one screen per type is kept. A matching screen is dropped immediately with no
            // exit transition; if several match, only the last one found is removed.
            foreach(GameScreen gs in screens)
            {
                //did you find something of the same type?
                if(gs.GetType() == screen.GetType())
                {
                    //save it off
                    matchedScreen = gs;
                }
            }
            //was something found?
            if(matchedScreen!=null)
            {
                //remove the matching screen
                screens.Remove(matchedScreen);
            }

            screen.ControllingPlayer = controllingPlayer;
            // Cleared so a screen that exited earlier can be added again.
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
                screen.LoadContent();
                
            // Added last, so it becomes the topmost screen and gets input first.
            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
                screen.UnloadContent();

            screens.Remove(screen);
            // Also removed from the working copy, so a screen removed during Update is not updated
            // later in the same frame.
            screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Matches by reference, unlike AddScreen, which matches by type.
        /// </summary>
        public bool IsScreenPresent(GameScreen givenScreen)
        {
            foreach (GameScreen gs in screens)
            {
                if (gs == givenScreen)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Expects alpha from 0 to 255. The byte cast wraps values outside that range, so 256
        /// becomes 0. It draws into the shared SpriteBatch, so it must be called between Begin and
        /// End.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            LADGame.Game.SpriteBatch.Draw (
                ScreenManager.TextureBlank,
                new Rectangle(0, 0, viewport.Width, viewport.Height),
                new Color(0, 0, 0, (int)(byte)alpha));
        }

        /// <summary>
        /// Removes the specified number of screens from the very top
        /// of the current screen stack
        /// </summary>
        public void ExitLastScreens(int numberOfScreensToRemove)
        {
            // With 4 screens and numberOfScreensToRemove 2, index 3 is removed at once and index 2
            // gets ExitScreen so it transitions off. Zero or less removes nothing. A count larger
            // than the stack removes every screen instantly, and none of them transitions.
            int lastScreenIndex = screens.Count - 1;
            for (int i = 0; i < numberOfScreensToRemove; i++)
            {
                if (lastScreenIndex < 0)
                {
                    break;
                }
                    
                if (i == numberOfScreensToRemove - 1)
                {
                    screens[lastScreenIndex].ExitScreen();
                }
                else
                {
                    RemoveScreen(screens[lastScreenIndex]);
                }
                    

                lastScreenIndex--;
            }

        }

    }
}
