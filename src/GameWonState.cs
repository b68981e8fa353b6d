/*
 * A game state that shows the win screen: a full-screen image, with the player's total, survival
 * and execution scores drawn over it in yellow. The constructor binds Start or Escape to a handler
 * that switches to the main menu state and opens its credits. LoadContent has to run before Draw,
 * because mSprite stays null until then. SetScore replaces the empty default score that Draw shows
 * otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
    class GameWonState : GameState
    {
        private InputManager mInputManager;
        private ControlMap mControlMap;
        private Sprite mSprite;

        private Player.PlayerScore mPlayerScore;

        public GameWonState(LADGame game):
            base(game)
        {
            mInputManager = mGame.getInputManager();
            mControlMap = new ControlMap();

            // Binding for advancing past this screen (and fully completing the game)
            ControlMap.ControlMapEntry controlMapEntry = 
                new ControlMap.ControlMapEntry("GotoMainMenu", Buttons.Start, Keys.Escape);
            // The handler is registered only for the Pressed event, so holding or releasing the
            // key does not call it again.
            controlMapEntry.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                GotoMainMenuHandler);
            mControlMap.AddBinding(controlMapEntry);
            
            mSprite = null;
            // An empty score is set here so that Draw has values to show even if SetScore is never
            // called.
            mPlayerScore = new Player.PlayerScore();
        }

        public override void LoadContent()
        {
            mSprite = new Sprite(mGame.Content.Load<Texture2D>(@"Sprites\UI\Screens\GameWon"), LADGame.Game.SpriteBatch);
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Update handles only input and does not call the base Update.
            mControlMap.HandleInput(mInputManager, gameTime);
        }

        public override void Reset()
        {
        }

        public void SetScore(Player.PlayerScore score)
        {
            mPlayerScore = score;
        }


        /**
         * Draw the game won screen with the player's scores.
         */
        public override void Draw()
        {
            mGame.GraphicsDevice.Clear(Color.Black);

            Rectangle displayArea = mGame.GraphicsDevice.Viewport.Bounds;
            mSprite.Draw(displayArea);

            // Put text on screen indicating the score the player got for
            // surviving and executing (and overall total)
            displayArea = new Rectangle(128,72,1024,576);
            float widthScale = (float)displayArea.Width / mGame.GraphicsDevice.Viewport.Bounds.Width;
            float heightScale = (float)displayArea.Height / mGame.GraphicsDevice.Viewport.Bounds.Height;

            string text = ""+mPlayerScore.TotalScore;
            Vector2 textSize = mGame.MinstrelPosterTwoFont_28pt.MeasureString(text);
            Vector2 textPos = new Vector2(
                displayArea.X + 10,
                displayArea.Y + 52);
            mGame.SpriteBatch.DrawString(mGame.MinstrelPosterTwoFont_28pt, text, textPos,
                Color.Yellow);

            text = "" + mPlayerScore.SurvivalScore;
            // Only the vertical offsets of the two lower lines are scaled, by 576 divided by the
            // viewport height. With a 720-pixel viewport the scale is 0.8, so this line goes at Y
            // = 72 + 154 * 0.8 = 195.2. The total line and the X position are not scaled.
            textPos.Y = displayArea.Y + 154 *heightScale;
            mGame.SpriteBatch.DrawString(mGame.MinstrelPosterTwoFont_18pt, text, textPos,
                Color.Yellow);

            text = "" + mPlayerScore.ExecutionScore;
            textPos.Y = displayArea.Y + 235 * heightScale;
            mGame.SpriteBatch.DrawString(mGame.MinstrelPosterTwoFont_18pt, text, textPos,
                Color.Yellow);
        }

        public void GotoMainMenuHandler(ControlMap.ControlMapEntry binding,
            ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
                // The returned state is cast to MainMenuState, and its credits are opened straight
                // after the switch.
                MainMenuState mainMenu = (MainMenuState)mGame.changeState(GameState.GAME_STATE_MAINMENU, false);
                mainMenu.ShowCreditsHandler();

        }
    }
}
