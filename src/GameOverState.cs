using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
	/// <summary>
	/// Shows the final score over a full-screen image and returns to the main menu on Start, Escape
	/// or Enter.
	/// </summary>
	class GameOverState : GameState
	{
		/// <summary>
		/// Current reference to the input manager
		/// </summary>
		private InputManager mInputManager;

		/// <summary>
		/// Control map used to process user input
		/// </summary>
		private ControlMap mControlMap;

		/// <summary>
		/// Sprite that is displayed during the game over screen rendering.
		/// </summary>
		private Sprite mSprite;

		/// <summary>
		/// Player score that was recorded during their gameplay before death.
		/// </summary>
		private Player.PlayerScore mPlayerScore;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="game"></param>
		public GameOverState(LADGame game) : base(game)
		{
			mInputManager = mGame.getInputManager();
			mControlMap = new ControlMap();

			// The gamepad Start button and Escape share one binding; Enter is a second
			// keyboard-only binding with no gamepad button.
			ControlMap.ControlMapEntry startButtonPressed = new ControlMap.ControlMapEntry("GotoMainMenu", Buttons.Start, Keys.Escape);
			startButtonPressed.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, GotoMainMenuHandler);
			mControlMap.AddBinding(startButtonPressed);

			startButtonPressed = new ControlMap.ControlMapEntry("GotoMainMenuAlt", null, Keys.Enter);
			startButtonPressed.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, GotoMainMenuHandler);
			mControlMap.AddBinding(startButtonPressed);

			mSprite = null;
			// An empty score object means Draw has something to show even if SetScore is never
			// called.
			mPlayerScore = new Player.PlayerScore();
		}

		/// <summary>
		/// Load the current sprites for the game over state.
		/// </summary>
		public override void LoadContent()
		{
			// Draw uses mSprite without a null check, so LoadContent must run before the first
			// Draw.
			mSprite = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Screens\\GameOver"), LADGame.Game.SpriteBatch);

			base.LoadContent();
		}

		/// <summary>
		/// Set the score that will be rendered on the game over screen.
		/// </summary>
		/// <param name="score"></param>
		public void SetScore(Player.PlayerScore score)
		{
			mPlayerScore = score;
		}

		/// <summary>
		/// Check the controls while updating.
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
			mControlMap.HandleInput(mInputManager, gameTime);
		}

		/// <summary>
		/// Reset the game over screen ignored.
		/// </summary>
		public override void Reset()
		{

		}

		/// <summary>
		/// Draw the sprites and any other text to the screen.
		/// </summary>
		public override void Draw()
		{
			mGame.GraphicsDevice.Clear(Color.Black);

			Rectangle spriteBounds = mGame.GraphicsDevice.Viewport.Bounds;
			mSprite.Draw(spriteBounds);

			// A fixed 1024 by 576 area offset by 128, 72 is used as the layout box for the score
			// text.
			spriteBounds = new Rectangle(128, 72, 1024, 576);
			// The scale factors are the box size over the viewport size; on a 1280 by 720 viewport
			// both are 0.8, so the text sits at x = 128 + 28.8 and is vertically centred on y = 72
			// + 96.
			float xScale = spriteBounds.Width / (float)mGame.GraphicsDevice.Viewport.Bounds.Width;
			float yScale = spriteBounds.Height / (float)mGame.GraphicsDevice.Viewport.Bounds.Height;

			string scoreText = String.Format("{0}", mPlayerScore.BaseScore);
			Vector2 scoreTextSize = mGame.MinstrelPosterTwoFont_28pt.MeasureString(scoreText);
			Vector2 scoreTextPos = new Vector2(spriteBounds.X + (36.0f * xScale), spriteBounds.Y + (120.0f * yScale) - (scoreTextSize.Y / 2.0f));
			mGame.SpriteBatch.DrawString(mGame.MinstrelPosterTwoFont_28pt, scoreText, scoreTextPos, Color.Yellow);
		}

		/// <summary>
		/// Event to go to the main menu
		/// </summary>
		/// <param name="binding"></param>
		/// <param name="eventType"></param>
		/// <param name="gameTime"></param>
		public void GotoMainMenuHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
		{
			mGame.changeState(GameState.GAME_STATE_MAINMENU);
		}
	}
}
