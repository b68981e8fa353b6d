using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client.UI.HudElements
{
	/// <summary>
	/// Base class for all forms of the In-Game HUD. When making a new HUD element, do not inherit from this class directly. Instead, use one of the derived classes (HudSprite, HudMeter, etc.)
	/// </summary>
	public abstract class HudElement
	{
		#region Variables

		/// <summary>
		/// Background texture for this element
		/// </summary>
		protected Texture2D mBackground;

		/// <summary>
		/// Direct reference to a game instance. Used for component access and drawing
		/// </summary>
		protected LADGame mGame;

		/// <summary>
		/// States if this component is currently being hidden (used for animation)
		/// </summary>
		protected bool mTryingToHide;

		/// <summary>
		/// States if this component is currently being shown (used for animation)
		/// </summary>
		protected bool mTryingToShow;

		#endregion

		#region Public Properties

		/// <summary>
		/// Is this hud element visible?
		/// </summary>
		public bool Visible { get; protected set; }

		#endregion

		#region Rendering Properties

		/// <summary>
		/// <para>Used by derived classes for animation. Currently not implemented.</para>
		/// <para>The amount of rotation (in radians) to apply to this component</para>
		/// </summary>
		public float Rotation { get; set; }

		/// <summary>
		/// Where on the screen this component is located
		/// </summary>
		public Rectangle Destination { get; set; }

		/// <summary>
		/// Position of this element on the screen
		/// </summary>
		public Vector2 Position { get; set; }

		/// <summary>
		/// Size of this element
		/// </summary>
		public Vector2 Size { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new hud element
		/// </summary>
		/// <param name="game">Reference to the current game instance</param>
		/// <param name="isVisible">Is the element initially visible?</param>
		private HudElement(LADGame game, bool isVisible)
		{
			// Both animation flags start cleared, so a new element is neither fading in nor out
			// regardless of its initial visibility.
			mGame = game;
			mTryingToHide = false;
			mTryingToShow = false;
			Visible = isVisible;
		}

		/// <summary>
		/// Creates a new hud element
		/// </summary>
		/// <param name="boundingBox">The screen rectangle where the element will be drawn</param>
		/// <param name="game">Reference to the current game instance</param>
		/// <param name="isVisible">Is the element initially visible?</param>
		private HudElement(Rectangle boundingBox, LADGame game, bool isVisible) : this(game, isVisible)
		{
			// The other constructors chain down to this one, so every element gets the same flag
			// setup before its rectangle and texture are assigned.
			Destination = boundingBox;
		}

		/// <summary>
		/// Creates a new hud element
		/// </summary>
		/// <param name="boundingBox">The screen rectangle where the element will be drawn</param>
		/// <param name="background">Background texture for the element</param>
		/// <param name="game">Reference to the current game instance</param>
		/// <param name="isVisible">Is the element initially visible?</param>
		public HudElement(Rectangle boundingBox, Texture2D background, LADGame game, bool isVisible) : this(boundingBox, game, isVisible)
		{
			mBackground = background;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs the Update and Draw loops for this element
		/// </summary>
		public void Run()
		{
			// Update runs even while hidden, so a derived element can still advance a show
			// animation that will make it visible again.
			Update();
			if (Visible)
				Draw();
		}

		/// <summary>
		/// Updates this component
		/// </summary>
		protected abstract void Update();

		/// <summary>
		/// Drawing call
		/// </summary>
		protected virtual void Draw()
		{
			// Drawn with the full texture as source and no origin offset, so any rotation pivots
			// around the top-left corner of Destination.
			mGame.SpriteBatch.Draw(mBackground, Destination, mBackground.Bounds, Color.White, Rotation, Vector2.Zero, SpriteEffects.None, 0f);
		}

		/// <summary>
		/// <para>Change this element's visibility.</para>
		/// <para>Elements that are derived from this class implement different aminations to show this element</para>
		/// </summary>
		public virtual void Show()
		{
			// A second Show during a running fade-in, or on a visible element, does nothing and
			// does not restart the animation.
			if (Visible || mTryingToShow)
				return;

			// Visible is set at once so Run keeps calling Draw while a derived class animates the
			// fade-in.
			Visible = true;
			mTryingToShow = true;
			mTryingToHide = false;
		}

		/// <summary>
		/// <para>Change this element's visibility.</para>
		/// <para>Elements that are derived from this class implement different aminations to hide this element</para>
		/// </summary>
		public virtual void Hide()
		{
			// Repeated Hide calls while hiding are ignored, so the fade is not restarted.
			if (!Visible || mTryingToHide)
				return;

			mTryingToHide = true;
			mTryingToShow = false;

			// In this base implementation ReadyToHide always returns true, so the element
			// disappears at once; derived classes that return false leave Visible set until their
			// animation finishes.
			if (ReadyToHide())
			{
				Visible = false;
				mTryingToHide = false;
			}
		}

		/// <summary>
		/// Test if the component is ready to fully show
		/// </summary>
		/// <returns>True if the component is fully showing. False if the component is in process of showing</returns>
		protected virtual bool ReadyToShow()
		{
			// The default has no animation, so it clears the flag and reports completion straight
			// away.
			mTryingToShow = false;
			return true;
		}

		/// <summary>
		/// Test if the component is ready to fully hide
		/// </summary>
		/// <returns>True if the component is fully hidden. False if the component is still in process of hiding</returns>
		protected virtual bool ReadyToHide()
		{
			mTryingToHide = false;
			return true;
		}

		#endregion
	}
}
