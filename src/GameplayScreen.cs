/*
 * A screen that, when created, sets its transition timings to 1.5 seconds on and 0.5 seconds off,
 * and passes each update to the base GameScreen; its content, input and draw methods do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System;
namespace Life_After_Death_Windows_Client
{
    class GameplayScreen : GameScreen
    {
        #region fields

        private ContentManager content;

        private SpriteFont gameFont;


        #endregion

        public GameplayScreen()
        {
            // The transition onto this screen takes three times as long as the 0.5 s transition
            // off it.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);       
        }


        public override void LoadContent()
        {
           
        }
        public override void UnloadContent()
        {
            
        }
        public override void  Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
 	         base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

             
        }
        public override void HandleInput(InputState input)
        {
        }
        public override void Draw(GameTime gameTime)
        {
             
        }
    }
}
