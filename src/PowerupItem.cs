using System;
using System.Linq;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;


namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// PowerupItem Class, this stores an ability in it's position ready to be picked up by 
    /// a player. Comes from our average GameObject so the game object handles most of the
    /// drawing, etc besides the special animation we need to draw...
    /// </summary>
    public class PowerupItem : GameObject, Drawable, ICollidable
    {
        #region Fields
        /// <summary>
        /// The ability this powerup stores and can give upon being picked up by a unit...
        /// </summary>
        private Ability mPowerupAbility;
        /// <summary>
        /// The amount of this powerup that can currently be stored on a unit (never used so far,
        /// all powerups = 1).
        /// </summary>
        private int mAmount;

        /// <summary>
        /// Since powerups are very easy to not be a SpriteSheet type, and it isn't worth storing
        /// just for one powerup, we just store a plain old Sprite with the ability and only use 
        /// a sprite for this if there isn't a Spritesheet for it in the powerup ability config.
        /// </summary>
        private Sprite mCurSprite;
        /// <summary>
        /// The last time we updated for updating the general cyclic visiblity of the powerup...
        /// </summary>
		private double mLastUpdate;
        /// <summary>
        /// Our first update so we can wait a little before being able to pickup powerups...
        /// </summary>
		private double mFirstUpdate;    
        /// <summary>
        /// Flag for determining if a unit can pickup a powerup...
        /// </summary>
		private bool mCanPickup;
        /// <summary>
        /// Flag for determining if the powerup sprite should be visible...
        /// </summary>
        private bool mVisible;
        #endregion

        /// <summary>
        /// Props..
        /// </summary>
        public bool IsVisible
        {
            get { return mVisible; }
            set
            {
                mVisible = value;
                if (value && mCurAnimation != null)
                {
                    mCurAnimation.Reset();
                    mCurAnimation.Start();
                }
                else if (mCurAnimation != null) 
                    mCurAnimation.Stop();
            }
        }
        /// <summary>
        /// Obtains the ability that this powerup item stores...
        /// </summary>
        public Ability GetPowerupAbility()
        {
            return mPowerupAbility;
        }

        /// <summary>
        /// Our custom constructor...
        /// </summary>
        /// <param name="position">The position we want to store the item at (hidden from the screen.</param>
        /// <param name="game">the game instance..</param>
        /// <param name="world">the world the game instance is in</param>
        /// <param name="powerupId">the id of the actual powerup stored in that areas config (powerups.xml) ex: cloak</param>
        public PowerupItem(Vector2 position, LADGame game, World world, String powerupId) : base(game, world)
        {
			mType = GameObjectType.WorldObject;
			// Schedules alive with no delay; the state is applied on the first update.
			mState.changeState((int)GAME_UNIT_STATE.ALIVE, 0);
			mPosition = position;
			mLastUpdate = 0;
            mVisible = true;
			mFirstUpdate = 0;
			mCanPickup = false;

			// A 32x32 pickup box is placed with the given position at its bottom centre.
			mBoundingBox = new Rectangle(0, 0, 32, 32);
			SetBoundingBoxFromPosition();

            // stuff for the actual powerup
            mPowerupAbility = Ability.CreateAbility(powerupId, world);

			// An "Icon" animation takes priority; the PowerupSprite texture is used only when
			// there is none.
			mCurAnimation = mPowerupAbility.GetAnimation("Icon");

			if (mCurAnimation == null && mPowerupAbility.Config.Properties.ContainsKey("PowerupSprite"))
			{
				// use this as texture for powerup instead of an animation.
				string spriteName = mPowerupAbility.Config.Properties["PowerupSprite"];
				mCurSprite = new Sprite(mGame.Content.Load<Texture2D>(spriteName), mGame.SpriteBatch);
				// Centres the sprite on its position, while animations use their own origin.
				mCurSprite.Origin = new Vector2(0.5f*mCurSprite.Width, 0.5f*mCurSprite.Height);
			}
        }

        /// <summary>
        /// Our Run logic of the powerup, used for updating frame animations when a sprite is available, as 
        /// well as for determining when the powerup can be picked up...
        /// </summary>
        public override void Run(GameTime curTime)
        {
            // A hidden powerup neither counts toward its pickup delay nor animates.
            if (!mVisible)
            {
                return;
            }

            if (curTime.TotalGameTime.TotalSeconds - mLastUpdate >= 1)
            {
                mLastUpdate = curTime.TotalGameTime.TotalSeconds;
            }
			// 0 means not yet started, so the delay begins at the first visible Run.
			if (mFirstUpdate == 0)
			{
				mFirstUpdate = curTime.TotalGameTime.TotalSeconds;
			}
			if (!mCanPickup)
			{
				// Pickup is allowed 0.5 s after the first visible update, so a dropped powerup is
				// not collected at once.
				if (curTime.TotalGameTime.TotalSeconds - mFirstUpdate >= 0.5)
				{
					mCanPickup = true;
				}
			}

            if (mCurAnimation != null)
            {
                mCurAnimation.Update(curTime);
            }
        }

        /// <summary>
        /// 
        /// Checks for a collision on this object (a unit completing this action is checking---we only
        /// respond when a player/unit has collided with their bbox into our collision box).
        /// 
        /// </summary>
		public override bool CheckCollision(ICollidable target)
        {
            // Only players can collide with powerups; every other object passes through.
            if (!(target is Player))
            {
                return false;
            }

            return target.GetBoundingBox().Intersects(mBoundingBox);
        }

        /// <summary>
        ///  The action we take when a unit has collided into us, when active...
        /// </summary>
		public override void OnCollision(ICollidable other) 
		{
            if (!(this.IsDead) && other is Player && mCanPickup)
            {
                bool pickedUp = false;
				string action = "store";

				if (mPowerupAbility.Config.Properties.ContainsKey("PickupAction"))
				{
					action = mPowerupAbility.Config.Properties["PickupAction"];
				}

				// "use" hands the ability over to be applied at once and always counts as picked
				// up; any other value stores it.
				if (action.Equals("use"))
				{
					((Player)other).AddPendingPowerup(mPowerupAbility);
					pickedUp = true;
				}
				else
				{
					pickedUp = ((Player)other).AddPowerup(mPowerupAbility);
				}                

                // picked up set this object to be destroyed...
                if (pickedUp)
                {
					SoundManager.Controller.PlaySound("Arcade Power Up 03");                    
                    // Die makes IsDead true, so later collisions in the same life do nothing.
                    this.Die();
                }
                else
                {// unable to pick it up due to unable to carry more..
                    // The message is shown only while the game is running, and it repeats on every
                    // collision while the player overlaps.
                    if (mGame.CurGameState is GameRunningState)
                    {
                        GameRunningState gState = (GameRunningState)mGame.CurGameState;
                        gState.AddStatusMessage("You cannot carry any more of this powerup.", Color.Red, true);
                    }
                }
            }
                
        }

        /// <summary>
        /// 
        /// Let's do our drawing here since the items aren't real objects, and they sometimes have sprites instead
        /// of the animations they are meant to have..excellent, so just adding a check to handle it here..
        /// 
        /// </summary>
        public override void Draw()
        {
            if (!mVisible)
            {
                return;
            }
            // Powerups are never flipped.
            SpriteEffects effect = SpriteEffects.None;           

            Rectangle viewport = mWorld.Viewport;

            if (viewport.Contains((int)mPosition.X, (int)mPosition.Y))
            {// draw when the object is within the viewport only
                Vector2 pos = mPosition;
                pos.X -= viewport.X;
                pos.Y -= viewport.Y;

                if (mCurAnimation != null)
                {
                    mCurAnimation.Draw(pos, effect);
                }
                else if (mCurSprite != null)
                {                    
                    mCurSprite.Draw(pos);
                }
            }
        }
        
    }
}
