/*
 * A credits screen opened from the main menu state. Each frame it draws a black backdrop, the
 * credits image stretched over the title-safe area and a proceed prompt in that area's
 * bottom-right corner, and it fades while transitioning. A/Enter or Start/Escape hands control
 * back through the owning MainMenuState's ExitCreditsHandler. Input is read only while the screen
 * is Active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client.UI.Screens
{
    public class CreditsScreen : GameScreen
    {
        private InputManager gameInputManager;
        private ControlMap mControlMap;

        private Texture2D mCreditsTexture;
        private Texture2D mCreditsProceedTexture;

        MainMenuState mStateManager;

        public CreditsScreen(InputManager manager, MainMenuState givenStateManager) :
            base()
        {
            gameInputManager = manager;
            mControlMap = new ControlMap();
            mStateManager = givenStateManager;

            // Exit the credits control mapping
            ControlMap.ControlMapEntry exitCreditsCMap =
              new ControlMap.ControlMapEntry("ScreenExit", Buttons.A, Keys.Enter);
            ControlMap.ControlMapEntry exitCreditsCMap2 =
              new ControlMap.ControlMapEntry("ScreenExit2", Buttons.Start, Keys.Escape);
            // Both bindings share the same handler, so either pair of keys closes the credits.
            exitCreditsCMap.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, ExitScreenHandler);
            exitCreditsCMap2.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, ExitScreenHandler);
            mControlMap.AddBinding(exitCreditsCMap);
            mControlMap.AddBinding(exitCreditsCMap2);

            
        }

        public void ExitScreenHandler(ControlMap.ControlMapEntry binding,
            ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            // The handler is registered only for Pressed, so this guard matters only if it is
            // registered for other events.
            if (eventType != ControlMap.ControlMapEntry.HandlerType.Pressed)
                return;

            mStateManager.ExitCreditsHandler();

        }


        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            mCreditsProceedTexture = content.Load<Texture2D>(@"Sprites\UI\Screens\Cutscenes\proceed");
            mCreditsTexture = content.Load<Texture2D>(@"Sprites\UI\Screens\Credits");
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // While the screen is transitioning or covered, key presses are ignored, but the base
            // update still runs so the transition can go on.
            if (screenState == Life_After_Death_Windows_Client.ScreenState.Active)
            {
                mControlMap.HandleInput(gameInputManager, gameTime);
            }
 	        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        }

        public override void Draw(GameTime gameTime)
        {
            // A new full-viewport black rectangle is built every frame so that nothing from
            // earlier frames shows around the safe area.
            RectangleShape bgShape = new RectangleShape(LADGame.Game.GraphicsDevice.Viewport.Bounds, Color.Black, LADGame.Game);
            bgShape.Draw();

            Rectangle safeBounds = LADGame.Game.TitleSafeArea;
            // Credits image fills the title safe area
            ScreenManager.SpriteBatch.Draw(mCreditsTexture, safeBounds, new Color(255, 255, 255));


            // Proceed text at bottom right
            Rectangle proceedBounds = new Rectangle(safeBounds.Right - 256, safeBounds.Bottom - 64,
                256, 64);
            // The prompt is 256x64, placed flush with the bottom-right of the safe area. A safe
            // area of (64, 36, 1152, 648) has its right edge at 1216 and its bottom at 684, so the
            // prompt starts at (960, 620).
            ScreenManager.SpriteBatch.Draw(mCreditsProceedTexture, proceedBounds, new Color(255, 255, 255));

            if (this.TransitionPosition > 0)
            {
                // The fade is applied only while TransitionPosition is above zero, with 255 minus
                // TransitionAlpha passed as the fade amount.
                this.ScreenManager.FadeBackBufferToBlack(255-TransitionAlpha);
            }

            base.Draw(gameTime);
        }

    }
}
