using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System.Timers;

namespace Life_After_Death_Windows_Client
{
	abstract public class GameObject : Drawable, ICollidable
	{
        #region Fields
        public enum GameObjectType
        {
            Unit,
            Projectile,
            Effect,
            WorldObject
        }

        // Other names for the GameUnit.UNIT_STATE numbers: all objects share one int state machine.
        public enum GameObjectState
        {
            STATE_DEAD = (int)GameUnit.UNIT_STATE.DEAD,
            STATE_ENTER_TELEPORT = (int)GameUnit.UNIT_STATE.ALIVE,
            STATE_IDLE = (int)GameUnit.UNIT_STATE.IDLE,
            STATE_HITGROUND = (int)GameUnit.UNIT_STATE.STUNNED,
            STATE_RUN = (int)GameUnit.UNIT_STATE.MOVING,
            STATE_BLOCK = (int)GameUnit.UNIT_STATE.BLOCK,
            STATE_FLINCH = (int)GameUnit.UNIT_STATE.FLINCH,
            STATE_BLOCK_HIT = (int)GameUnit.UNIT_STATE.BLOCK_HIT
        }

        // ATTACK and KNOCKBACK take the slots that enemies never enter as BLOCK (5) and BLOCK_HIT (7).
        public enum GAME_UNIT_STATE
        {
            DEAD = (int)GameUnit.UNIT_STATE.DEAD,
            ALIVE = (int)GameUnit.UNIT_STATE.ALIVE,
            IDLE = (int)GameUnit.UNIT_STATE.IDLE,
            STUNNED = (int)GameUnit.UNIT_STATE.STUNNED,
            MOVE = (int)GameUnit.UNIT_STATE.MOVING,
            ATTACK = (int)GameUnit.UNIT_STATE.BLOCK,
            FLINCH = (int)GameUnit.UNIT_STATE.FLINCH,
            KNOCKBACK = (int)GameUnit.UNIT_STATE.BLOCK_HIT
        }

        // int names for the UNIT_STATE numbers, used uncast by EnemyAI.
        public const int GO_STATE_DIE = (int)GameUnit.UNIT_STATE.DEAD;
        public const int GO_STATE_IDLE = (int)GameUnit.UNIT_STATE.IDLE;
        public const int GO_STATE_STUNNED = (int)GameUnit.UNIT_STATE.STUNNED;
        public const int GO_STATE_MOVE = (int)GameUnit.UNIT_STATE.MOVING;
        public const int GO_STATE_HITSTUN = (int)GameUnit.UNIT_STATE.FLINCH;
		
        protected GameObjectType mType;   // our game object type..
        
        // game, configuration
		protected LADGame mGame;
		protected World mWorld; // the world object this GameObject object belongs to (we need to know/find sprite sheets, etc)

        // general properties
		protected String mName;
		protected bool mIndestructible;
		protected bool mInvulnerable;
		protected bool mInvisible;
		protected float mMoveSpeedModifier;
		protected List<Effect> mCurEffects;
		protected bool mCollidable;
		protected bool mWorldCollide;
		
        // physics
		protected float mOrientation;   // absolute direction this object is facing (north, east, etc) (direction is relative)
		protected Vector2 mDirection;   // general direction this object is facing
		protected Vector2 mPosition;    // where our object center is
		protected Vector2 mVelocity;    // our speed modifiers that get used in the physics simulator to move us...
		protected Rectangle mBoundingBox;   // where our bounding box currently is (as a rectangle)
		protected bool mIgnoreWorldCollision;   // some slash attacks and knockdown, when a player dies and some powerups can break world collision...
		protected bool mHasShadow;

        // animations
        protected Dictionary<String, SpriteSheet> mSpriteSheets;
		protected Dictionary<String, Animation> mAnimations;
		protected Animation mCurAnimation;
        protected Animation mLastAnimation;

        /// <summary>
        /// sprite flip initial should be false for something that is initially facing left but should flip horizontally to get back to
        /// the normal front only facing for most sprites is started for the most part to save max amount of sprite sheets.....
        /// </summary>
        protected bool mSpriteFlipInitialXDir;


        protected ObjectState mState;   // our current state (alive, dying, dead, etc)

		#endregion
		#region Constructors and Initialisation
		public GameObject(LADGame game, World world)
		{
			mGame = game;
			mWorld = world;

			mState = new ObjectState((int)GAME_UNIT_STATE.ALIVE, this);
			mSpriteSheets = new Dictionary<String, SpriteSheet>();
			mAnimations = new Dictionary<String, Animation>();

			mCurEffects = new List<Effect>();
			mCollidable = true;

			// parms
			mMoveSpeedModifier = 1.0f;
			mSpriteFlipInitialXDir = false; // for the most part, we are facing right when we start...

			mIgnoreWorldCollision = false;

			mHasShadow = false;

			NoClip = false;
		}
		#endregion
		#region Update and Physics
		public void Update(GameTime curTime)
		{
			// The state timer advances before Run, so Run sees a state change on the frame it
			// happens.
			this.mState.update();
			this.Run(curTime);
            // Effect objects skip movement, animation updates and nested effect updates.
            if (this.mType != GameObjectType.Effect)
            {
                this.Move(mVelocity.X, mVelocity.Y);
                if (this.mCurAnimation != null)
                {
				    this.mCurAnimation.Update(curTime);
                }
                UpdateEffects(curTime);
            }
		}
        public GameObjectType ObjectType
        {
            get
            {
                return mType;
            }
        }
		public ObjectState State
		{
			get
			{
				return this.mState;
			}
			set
			{
				this.mState = value;
			}
		}

		public LADGame LADGame
		{
			get
			{
				return mGame;
			}
		}

		public World World
		{
			get
			{
				return mWorld;
			}
		}

		public Vector2 Direction
		{
			get
			{
				return mDirection;
			}
			set
			{
				mDirection = value;
			}
		}

		public String Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}

		public Animation CurAnimation
		{
			get
			{
				return mCurAnimation;
			}
		}

        public Animation LastAnimation
        {
            get
            {
                return mLastAnimation;
            }
        }

		public abstract void Run(GameTime curTime);

		public bool NoClip { get; set; }

		#endregion
		#region General Getters and Setters
		#region Properties
        public SpriteSheet GetSpriteSheet(string name)
        {
            // Throws KeyNotFoundException for an unknown name.
            return mSpriteSheets[name];
        }

		public bool IsVisible
		{
			get
			{
				return !mInvisible;
			}
			set
			{
				mInvisible = !value;
			}
		}
		
		/// <summary>
		/// Modifier of the normal speed of the object. Used by myPlayer's Toolbespeed to punish 
		/// him for using toolbe, for any other effects that might slow the char down (i.e. web
		/// clings) or speed him up (i.e. speed powerups or cloaksgiven by witches)
		/// </summary>
		public float MoveSpeedModifier
		{
			get
			{
				return mMoveSpeedModifier;
			}
			set
			{
				mMoveSpeedModifier = value;
			}
		}

		public bool IsDead
		{
			get
			{
				return mState.State == GO_STATE_DIE;
			}
		}

		public bool Invulnerable
		{
			get
			{
				return mInvulnerable;
			}
			set
			{
				mInvulnerable = value;
			}
		}

		#endregion
        public Vector2 Position
        {
			get
			{
				return mPosition;
			}

			set
			{
				mPosition = value;
                // Keeps the bounding box following the position; the position is the bottom centre
                // of the box.
                SetBoundingBoxFromPosition();
			}
        }

		public Vector2 Velocity
		{
			get
			{
				return mVelocity;
			}
		}

		public float Orientation
		{
			get
			{
				return mOrientation;
			}
			set
			{
				mOrientation = value;
			}
		}

        public Rectangle GetBoundingBox()
        {
		    return mBoundingBox;
        }

        public void SetBoundingBox(Rectangle bbox)
        {
		    mBoundingBox = bbox;
        }

		public Vector2 GetBoundingBoxCenter()
		{
			return new Vector2(mBoundingBox.Center.X, mBoundingBox.Center.Y);
		}

		public bool Collidable
		{
			get
			{	
				return this.mCollidable;
			}
		}

		public bool HasShadow
		{
			get
			{
				return this.mHasShadow;
			}
		}

		#endregion
		#region Movement Details
		public virtual void SetBoundingBoxFromPosition()
		{
			// Example: position (100,200) with a 32x32 box gives a box at (84,168), so the
			// position is the bottom centre.
			mBoundingBox.X = (int)mPosition.X - (mBoundingBox.Width/2);
			mBoundingBox.Y = (int)mPosition.Y - mBoundingBox.Height;
		}

        public void AddEffect(Effect effect)
        {
            mCurEffects.Add(effect);
        }

        /// <summary>
        /// Remove all effects with a certain id -- Effects are to be used for inner workings since in the case 
        /// of the Web the effect would still be on a unit even if the unit was dead and repopped in another map,
        /// 
        /// We cant really use power ups because the whole idea behind them is they can stack and perhaps trigger some
        /// crazy ass effects.
        /// </summary>
        /// <param name="effectId"></param>
        public void RemoveEffect(string effectId)
        {
            List<Effect> removeItems = new List<Effect>();

            foreach (Effect effect in mCurEffects)
            {
                if (effect.Id == effectId)
                {
                    removeItems.Add(effect);
                }
            }

            // Removal happens in a second pass because changing mCurEffects while iterating over
            // it would throw.
            foreach (Effect effect in removeItems)
            {
                effect.RemoveEffect();
                mCurEffects.Remove(effect);
            }
        }

        public virtual void SetPositionFromBoundingBox()
        {
            mPosition.X = mBoundingBox.X + (mBoundingBox.Width/2);
            mPosition.Y = mBoundingBox.Y + mBoundingBox.Height;
        }

		public virtual bool CheckCollision(ICollidable target)
		{
			if (!mCollidable)
			{
				return false;
			}
			
			return target.GetBoundingBox().Intersects(mBoundingBox);
		}

		public virtual void OnCollision(ICollidable other)
		{
		}
		
		public virtual void Die()
		{
			mState.forceStateChange(GO_STATE_DIE); // even while a timed change is pending
		}


       
		public virtual void Move(float x, float y)
		{
			if (IsDead)
			{
				return;
			}

			if (x == 0 && y == 0)
			{
				return;
			}
            // Scales movement by the global game speed before any world clamping.
            float moveX = mGame.mGameSpeed * x;
            float moveY = mGame.mGameSpeed * y;

            // Fractions of 0.5 or more round up, e.g. 2.6 becomes 3; smaller fractions are kept as
            // they are.
            if ((moveX - System.Math.Floor(moveX)) >= 0.5)
            {
                moveX = (float)System.Math.Floor((moveX + 0.5f));
            }

            if ((moveY - System.Math.Floor(moveY)) >= 0.5)
            {
                moveY = (float)System.Math.Floor((moveY + 0.5f));
            }
			
			// Projectiles and objects that ignore world collision move freely; others are clamped
			// to walkable ground.
			if (mType != GameObjectType.Projectile && !this.mIgnoreWorldCollision)
            {
				mPosition = mWorld.ClampToWalkableWorld(mPosition, moveX, moveY);
			}
            else
            {
				mPosition.X += moveX;
				mPosition.Y += moveY;
			}
			
			SetBoundingBoxFromPosition();

			// Clamping the box and then taking the position back from it keeps the two in step at
			// the world edge.
			if (mType != GameObjectType.Projectile && !this.NoClip)
			{
				mBoundingBox = mWorld.ClampBoundingBoxToWorld(mBoundingBox);
			}
			SetPositionFromBoundingBox();

			// A zero direction normalizes to NaN, which would then affect the flip choice in Draw.
			mDirection.Normalize();
		}

        protected virtual void UpdateEffects(GameTime gameTime)
        {
            List<Effect> removeEffects = new List<Effect>();

            foreach (Effect effect in mCurEffects)
            {
                effect.Update(gameTime);

                // Dead effects are collected first and removed after the loop, for the same reason
                // as in RemoveEffect.
                if (!effect.IsAlive())
                {
                    removeEffects.Add(effect);
                }
            }

            foreach (Effect effect in removeEffects)
            {
                mCurEffects.Remove(effect);
            }
        }

		#endregion
		#region Render
		public virtual void DrawShadow()
		{
		}

		public virtual void Draw()
		{
            SpriteEffects effect = SpriteEffects.None;

            // if this animation's sprite won't flip for a specific reason (i.e. holding a shield in the default pos, but
            // not when holding sword), supress this animation
			if (mSpriteFlipInitialXDir)
			{
				if (mDirection.X > 0)
				{
					effect = SpriteEffects.FlipHorizontally;
				}
			}
			else if (mDirection.X < 0)
			{
				effect = SpriteEffects.FlipHorizontally;
			}

            Rectangle viewport = mWorld.Viewport;
			// Only the object's centre is tested, so an object whose centre is off screen is not
			// drawn even if part of it is visible.
			if (viewport.Contains((int)mPosition.X, (int)mPosition.Y))
			{// draw when the object is within the viewport only
				Vector2 pos = mPosition;
				pos.X -= viewport.X;
				pos.Y -= viewport.Y;

                // A dead object is drawn only when it has a "Die" animation.
                if (!IsDead || (IsDead && mAnimations.ContainsKey("Die")))
                {
                    mCurAnimation.Draw(pos, effect);
                }				

				// debug draw of our bounding box
				RectangleShape bbox = new RectangleShape(new Rectangle(mBoundingBox.X - viewport.X, mBoundingBox.Y - viewport.Y, mBoundingBox.Width, mBoundingBox.Height), Color.Green, 2, mGame);

				//debug draw of our object center
				Rectangle objectCenter = new Rectangle((int)mPosition.X-2, (int)mPosition.Y-2, 2, 2);
				objectCenter.X -= viewport.X;
				objectCenter.Y -= viewport.Y;
				RectangleShape objRect = new RectangleShape(objectCenter, Color.Blue, 1, mGame); 
			}
		}
		#endregion
		
        #region ObjectState
        /// <summary>
        /// Timed state machine: changeState locks and schedules the next state, and update applies
        /// it once the time has passed.
        /// </summary>
        public class ObjectState
        {
            public ObjectState(int state, GameObject obj)
            {
                m_Owner = obj;
                State = state;
                ChangedStateThisFrame = false;
                Locked = false;
            }

            GameObject m_Owner;


            public bool ChangedStateThisFrame { get; private set; }

            public int State { get; private set; }

            public bool Locked { get; private set; }

            private int m_iNextState;

            public int NextState { get { return m_iNextState; } }

            public void forceStateChange(int state)
            {
                m_dtoggleTime = 0;
                this.State = m_iNextState = state;
                this.Locked = false;
            }

            public void changeState(int state)
            {
                this.changeState(state, 0);
            }

            public void changeState(int state, int numFrames)
            {
                // Frames are turned into time at 30 fps, e.g. 3 frames are about 100 ms.
                this.changeState(state, numFrames * frameTimeConst);
            }

            public void changeState(int state, double milliseconds)
            {
                // While a change is pending, further changeState calls are ignored; use
                // forceStateChange to override.
                if (!Locked)
                {
                    // Uses wall-clock time (UTC, in milliseconds), so a pause in game time does
                    // not delay the change, and the deadline does not wrap at midnight.
                    m_dtoggleTime = DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMillisecond + milliseconds;
                    this.ToggleState();
                    m_iNextState = state;
                }
            }

            // Called at the start of each update
            // Update the state of all active params
            public void update()
            {
                // The new state is applied on the first update after the deadline, which also
                // unlocks it.
                if (DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMillisecond > m_dtoggleTime && Locked)
                {
                    State = m_iNextState;
                    ChangedStateThisFrame = true;
                    ToggleState();
                }
                else
                {
                    ChangedStateThisFrame = false;
                }
            }

            // Toggle the state of the object
            private void ToggleState()
            {
                if (Locked)
                {
                    Locked = false;
                }
                else
                {
                    Locked = true;
                }
            }


            private static double frameTimeConst = 1000.0 / 30.0; // Single frame time for 30fps

            // the timer we use for state changes
            double m_dtoggleTime;

        }
        #endregion

    }
}
