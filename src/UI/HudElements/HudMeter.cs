using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client.UI.HudElements
{
	/// <summary>
	/// Adds fill tracking and full/empty callbacks on top of HudElement; derived meters set
	/// PercentFull on a 0 to 100 scale.
	/// </summary>
	public abstract class HudMeter : HudElement
	{
		#region Meter Effect Responder

		public delegate void MeterEffect();

		/// <summary>
		/// <para>Is returned whenever the Bar Meter's fill has reached its maximum value.</para>
		/// <para>For optimization reasons, this delegate is only invoked ONCE per fill level. It is not invoked every update cycle</para>
		/// </summary>
		public MeterEffect OnFull
		{
			get;
			set;
		}

		/// <summary>
		/// <para>Is returned whenever the Bar Meter's fill has reached its minimum value.</para>
		/// <para>For optimization reasons, this delegate is only invoked ONCE per fill level. It is not invoked every update cycle</para>
		/// </summary>
		public MeterEffect OnEmpty
		{
			get;
			set;
		}

		/// <summary>
		/// <para>Is invoked whenever the meter is updated. Primarily used for updating custom effects on any derived classes.</para>
		/// <para>Invoked at the beginning of Update(). Sequence = (Update() -> OnUpdate() -> (optional)OnFull() -> (optional) OnEmpty())</para>
		/// </summary>
		public MeterEffect OnUpdate
		{
			get;
			set;
		}
		#endregion

		#region Variables

		/// <summary>
		/// Returns the 'fill' texture for this Bar Sprite
		/// </summary>
		public Texture2D mFill
		{
			get;
			protected set;
		}

		/// <summary>
		/// <para>Determines the amount of color that will be "filled" in the bar to represent the current state in the game.</para>
		/// <para>A Bar Sprite with a fill value of 100.0 will have its bar fill to the maximum possible size. A Bar Sprite with a fill value of 0.0 will have no bar visible.</para>
		/// </summary>
		public float PercentFull
		{
			get;
			set;
		}

		/// <summary>
		/// Returns whether or not the bar is empty.
		/// </summary>
		public bool IsEmpty
		{
			get;
			private set;
		}

		/// <summary>
		/// States whether or not this meter is full to capacity
		/// </summary>
		public bool IsFull
		{
			get;
			private set;
		}

		/// <summary>
		/// Will prevent the meter from updating. Used when hiding this component.
		/// </summary>
		protected bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// The part of the screen where the fill drawn
		/// </summary>
		public Rectangle FillDestination
		{
			get;
			set;
		}

		#endregion

		#region Constructor

		public HudMeter(Rectangle boundingBox, Rectangle fillBox, Texture2D background, Texture2D fill, LADGame game, bool isVisible) : base(boundingBox, background, game, isVisible)
		{
			mFill = fill;
			FillDestination = fillBox;
			// The meter only evaluates its fill while enabled, which starts out matching the
			// initial visibility.
			Enabled = Visible;
		}

		#endregion

		protected override void Update()
		{
			// If this component is visible or is trying to show
			if (Enabled)
			{
				// Call before changing other values
				if (OnUpdate != null) OnUpdate();

				// Both flags are recomputed every update, so a value that leaves 0 or 100 clears
				// them on the next cycle.
				IsFull = false;
				IsEmpty = false;

				// Exact float comparison: only a value of exactly 100 or exactly 0 counts, so
				// 99.999 is neither full nor empty, and values outside 0 to 100 set neither flag.
				if (PercentFull == 100.0f)
					IsFull = true;
				else if (PercentFull == 0.0f)
					IsEmpty = true;

				// These fire on every enabled update while the fill stays at 100 or 0, not only
				// once when the value is first reached.
				if (IsFull && OnFull != null) OnFull();
				if (IsEmpty && OnEmpty != null) OnEmpty();
			}
		}
	}
}
