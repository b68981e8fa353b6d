using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client.UI.HudElements
{
	/// <summary>
	/// <para>An arbitrary Sprite that that will "fill" up with a colorful bar over the sprite. The color of the bar and the "rate" of filling is arbitrary.</para>
	/// <para>BarSprite's are good for implementing progress bar and HUD status indicators. For example, one Bar Sprite can be the player's current health. Another Bar Sprite can then be the enemy's health. The health bars will raise and lower as damage is received and dealt</para>
	/// </summary>
	public sealed class HudBarMeter : HudMeter
	{
		#region Delegates
		#endregion

		#region Variables

		#region Graphics

		/// <summary>
		/// Alpha value used when drawing the bar (used for the show and hide animation); a bar
		/// that starts visible is drawn opaque.
		/// </summary>
		short alpha = 255;

		/// <summary>
		/// A texture that will overlay the Bar Sprite. This texture is arbitrary.
		/// </summary>
		private Texture2D mDisappearOverlay;

		/// <summary>
		/// A shader effect that performs the "disappear" function on represents the bar fill
		/// </summary>
		private Microsoft.Xna.Framework.Graphics.Effect mHideEffect;

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a Bar Sprite and loads the content used by its show and hide animation.
		/// </summary>
		/// <param name="destination">The screen rectangle where the bar will be drawn</param>
		/// <param name="fillRect">The screen rectangle where the fill will be drawn</param>
		/// <param name="background">Background texture of the bar</param>
		/// <param name="fill">Texture used for the fill of the bar</param>
		/// <param name="game">Reference to the current game instance</param>
		/// <param name="isVisible">Is the bar initially visible?</param>
		public HudBarMeter(Rectangle destination, Rectangle fillRect, Texture2D background, Texture2D fill, LADGame game, bool isVisible) : base(destination, fillRect, background, fill, game, isVisible)
		{
			// Content is loaded per instance through the game's content manager.
			mHideEffect = mGame.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders/Disappear");
			mDisappearOverlay = mGame.Content.Load<Texture2D>("Extras/FadeGradient");
		}

		#endregion

		#region Methods

		protected override void Update()
		{
			// Alpha moves by 4 per update, so a full fade from 255 to 0 (or 0 to 255) takes about
			// 64 updates.
			if (mTryingToHide && !ReadyToHide())
			{
				alpha -= 4;
			}
			if (mTryingToShow && !ReadyToShow())
			{
				alpha += 4;
			}
			// The base update only does work while Enabled, so a hiding bar stops checking fill
			// and firing callbacks.
			base.Update();
		}

		protected override void Draw()
		{
			SpriteBatch sb = mGame.SpriteBatch;
			GraphicsDevice device;

			// During a fade the shared sprite batch is ended and restarted with the disappear
			// shader, then restarted again afterwards so later HUD elements draw with ordinary
			// alpha blending; this assumes the batch was already begun.
			if (mTryingToHide || mTryingToShow)
			{
				device = mGame.GraphicsDevice;

				sb.End();

				// Sampler textures
				device.Textures[1] = mDisappearOverlay;

				// Begin drawing the sprite batch using the variables
				sb.Begin(SpriteSortMode.Deferred, null, null, null, null, mHideEffect);
				mGame.SpriteBatch.Draw(mBackground, Destination, mBackground.Bounds, new Color(255, 255, 255, alpha), Rotation, Vector2.Zero, SpriteEffects.None, 0f);
				// Fill height scales with PercentFull/100; for example a 200 pixel tall fill box
				// at 37.5 percent draws 75 pixels, anchored at the top edge.
				mGame.SpriteBatch.Draw(mFill, new Rectangle(FillDestination.Left, FillDestination.Top, FillDestination.Width, (int)(FillDestination.Height * PercentFull / 100)), new Rectangle(mFill.Bounds.Left, mFill.Bounds.Top, mFill.Bounds.Width, (int)(mFill.Height * PercentFull / 100)), new Color(255, 255, 255, alpha), Rotation, Vector2.Zero, SpriteEffects.None, 0f);

				sb.End();
				sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			}
			else
			{
				mGame.SpriteBatch.Draw(mBackground, Destination, mBackground.Bounds, new Color(255, 255, 255, alpha), Rotation, Vector2.Zero, SpriteEffects.None, 0f);
				Rectangle destFill, sourceFill;
				{
					// Source and destination are cut by the same fraction so the visible portion
					// of the fill texture is not stretched.
					destFill = new Rectangle(FillDestination.Left, FillDestination.Top, FillDestination.Width, (int)(FillDestination.Height * PercentFull / 100));
					sourceFill = new Rectangle(mFill.Bounds.Left, mFill.Bounds.Top, mFill.Bounds.Width, (int)(mFill.Bounds.Height * PercentFull / 100));
					mGame.SpriteBatch.Draw(mFill, destFill, sourceFill, new Color(255, 255, 255, alpha), Rotation, Vector2.Zero, SpriteEffects.None, 0f);
				}
			}
		}

		/// <summary>
		/// Shows Bar Sprite over time if it is hidden and is supposed to be drawn
		/// </summary>
		public override void Show()
		{
			if (Visible)
				return;

			Enabled = true;
			// Starting from alpha 0 lets the fade-in ramp up in Update.
			alpha = 0;
			base.Show();
		}

		/// <summary>
		/// Hides the Bar Sprite over time if it is drawn
		/// </summary>
		public override void Hide()
		{
			if (!Visible)
				return;

			// Disabling first stops fill callbacks for the rest of the fade-out.
			Enabled = false;
			// Starting from 255 so the fade-out counts down; base.Hide then calls ReadyToHide,
			// which returns false, keeping the element visible until alpha reaches 0.
			alpha = 255;
			base.Hide();
		}

		protected override bool ReadyToHide()
		{
			// Alpha can step below 0 or above 255 by up to 3 before these checks end the fade.
			if (alpha <= 0)
			{
				Visible = false;
				mTryingToHide = false;
				return true;
			}
			return false;
		}

		protected override bool ReadyToShow()
		{
			if (alpha >= 255)
			{
				Visible = true;
				mTryingToShow = false;
				return true;
			}
			return false;
		}


		#endregion

		#region Helpers

		/// <summary>
		/// Returns a point on the unit circle whose angle is wall-clock seconds of the day times
		/// speed, so the position depends on system time rather than game time.
		/// </summary>
		static Vector2 MoveInCircle(float speed)
		{
			// Measure time in seconds (TotalSeconds is a "double"), multiplied by our speed. This creates a "radian" value that is used a bit later
			double time = System.DateTime.Now.TimeOfDay.TotalSeconds * speed;

			// Trig functions use the variable "theta" to calculate their value. Theta and Radians are direct equivalents (ex. Cos(pi/2) is the same as Cos(90))
			// Calculate the final X and Y position of the object
			float x = (float)Math.Cos(time);
			float y = (float)Math.Sin(time);

			// Return position as a Vector2, where X is X and Y is Y
			return new Vector2(x, y);
		}

		/// <summary>
		/// Calculates the X and Y motion of an object that is moved in clear circle
		/// </summary>
		/// <param name="texture">The texture being moved, used to center the circle on the screen</param>
		/// <param name="speed">The speed at which the circle will be traversed</param>
		/// <returns>X and Y positions where the object should be drawn</returns>
		private Vector2 MoveInCircle(Texture2D texture, float speed)
		{
			Viewport vp = mGame.GraphicsDevice.Viewport;
			// Integer division is done before the float conversion, so odd differences round down;
			// the result centres the texture with a 128 pixel radius.
			float x = (vp.Width - texture.Width) / 2;
			float y = (vp.Height - texture.Height) / 2;
			return (MoveInCircle(speed) * 128) + new Vector2(x, y);
		}

		#endregion
	}
}
