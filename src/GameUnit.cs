using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// AI Delegate that defines the game units behavior out in the game world.
    /// This will typically be subclassed to tweak behavior for different units in the game.
    /// 
    /// Each GameUnit will create and join the rest of a game world.
    /// </summary>
    public abstract class GameUnit : GameObject, Drawable, ICollidable
    {
        /// <summary>
        /// Values are explicit from zero, so the ordinal of each power is stable if it is stored or
        /// compared as an integer.
        /// </summary>
        public enum GameUnitPower
        {
            DeathEnergy = 0,
            SpecialEnergy,
            Armor
        }

        // Unit State Constants
        public enum UNIT_STATE
        {
            /// <summary>
            /// State values are cast to int for ObjectState, so reordering these members changes
            /// every stored or compared state number.
            /// </summary>
            DEAD = 0,
            ALIVE,
            IDLE,
            STUNNED,
            MOVING,
            BLOCK,
            FLINCH,
            BLOCK_HIT,
            NEXT
        };

        // Numbered past every PLAYER_STATE (and so every enemy state), so they collide with none.
        public enum UnitStates
        {
            ABILITY_USE = Player.PLAYER_STATE.PLAYER_STATE_NEXT,
            DYING,
            EXAMINING
        };

        //Number of seconds after taking damage that gameUnit is immune to hitStun
        public static float HIT_STUN_IMMUNITY_DELAY = 2;

        /// <summary>
        /// The unit's current health.
        /// This will be incremented and decremented as the unit takes damage.
        /// </summary>
        protected int mCurHealth;

        /// <summary>
        /// The unit's maximum health.
        /// </summary>
        protected int mMaxHealth;

        /// <summary>
        /// Location where the game unit can spawn a projectile from
        /// </summary>
        protected Vector2 mProjectileSpawnPos;

        public bool mReceivedDamage { get; protected set; }
        public bool HitByAttack { get; set; }

        //Last-recorded hit-stun time for the unit (used for block hit-stun immunity)
        protected double mLastHitStun;
        //Flag indicating whether the unit is currently immune to hit-stun
        protected bool mIsHitStunImmune;
        //Flag indicating whether the unit can be hit-stun immune
        protected bool mCanBeHitStunImmune;
        //Flag indicating whether the unit can be stunned
        protected bool mCanBeStunned;
        //Flag indicating whether the unit can be knocked back by effects
        protected bool mCanKnockback;

        /// <summary>
        /// A set of the unit's Abilities.
        /// </summary>
        protected Dictionary<string, Ability> mAbilities;

        // The ability currently being used by the GameUnit.
        // Can be null if the GameUnit is not attacking.
        protected Ability mActiveAbility;

        //Shadow drawn under the object
        private Sprite mShadowSprite;

        //Amount of damage the unit's armor absorbs from each hit
        protected int mArmor;

        /// <summary>
        /// Get the unit's current level of the given power.
        /// </summary>
        public abstract int GetPowerLevel(GameUnitPower powerType);

        /// <summary>
        /// Set the unit's level of the given power.
        /// </summary>
        public abstract void SetPowerLevel(GameUnitPower powerType, int amount);

        /// <summary>
        /// Get the unit's maximum level of the given power.
        /// </summary>
        public abstract int GetMaxPowerLevel(GameUnitPower powerType);

        /// <summary>
        /// Adjust the unit's level of the given power by the given amount.
        /// </summary>
        public abstract void AdjustPowerLevel(GameUnitPower powerType, int amount);

        /// <summary>
        /// Unit specific behavior for the frame which has passed.
        /// </summary>
        protected abstract void Think(GameTime gameTime);

        /// <summary>
        /// Default constructor.
        /// <param name="game">The game the unit is a part of</param>
        /// <param name="world">The world the unit lives in</param>
        /// <param name="maxHealth">The unit's upper limit on health</param>
        /// </summary>
        public GameUnit(LADGame game, World world, int maxHealth) : base(game, world)
        {
            // mGame and mWorld are set again here after the base constructor, so later code in
            // this constructor can rely on them.
            mGame = game;
            mWorld = world;
            mReceivedDamage = false;
            // Health starts full: current and maximum both take maxHealth.
            mCurHealth = mMaxHealth = maxHealth;
            // Units start ALIVE; IsDead and DoDamage read this state.
            mState = new ObjectState((int)UNIT_STATE.ALIVE, this);
            mName = "GameUnit";
            mArmor = 0;
            mCanBeHitStunImmune = false;
            mIsHitStunImmune = false;
            mLastHitStun = 0;
            mCanBeStunned = true;
            mCanKnockback = true;
            mIndestructible = false;
            mInvulnerable = false;
            mInvisible = false;

            mCurEffects = new List<Effect>();
            mSpriteSheets = new Dictionary<string, SpriteSheet>();
            mAnimations = new Dictionary<string, Animation>();
            mAbilities = new Dictionary<string, Ability>();
            mActiveAbility = null;
            mProjectileSpawnPos = new Vector2(0, 0);

            mHasShadow = true;

            // The shadow texture is loaded through the content manager on every construction, so
            // mGame.Content and SpriteBatch must be ready before any unit is built.
            mShadowSprite = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\Misc\\World\\blobShadow"), mGame.SpriteBatch);
        }

        /// <summary>
        /// Get the spawn position for a projectile, given the game unit's current position and direction. 
        /// </summary>
        /// <returns>The desired spawn location</returns>
        public virtual Vector2 GetProjectileSpawnPos()
        {
            // The default returns the origin; subclasses that fire projectiles override this.
            // MeleeAttackEffect reads its Y to place hit sprites.
            return new Vector2(0, 0);
        }
        public virtual Vector2 GetProjectileSpawnPos(ProjectileConfig projCfg)
        {
            return GetProjectileSpawnPos();
        }
        /// <summary>
        /// Get the spawn position for a projectile, given the game unit's current position and direction. 
        /// </summary>
        /// <param name="direction">Given the direction the projectile will travel.</param>
        /// <returns>The desired spawn location</returns>
        public virtual Vector2 GetProjectileSpawnPos(Vector2 direction)
        {
            return new Vector2(0, 0);
        }
        public virtual Vector2 GetProjectileSpawnPos(Vector2 direction, ProjectileConfig projCfg)
        {
            return GetProjectileSpawnPos(direction);
        }
        public virtual Vector2 GetOverheadEffectPos()
        {
            // Top centre of the bounding box, e.g. Left 100, Width 40, Top 50 gives (120, 50).
            return new Vector2(mBoundingBox.Left + mBoundingBox.Width / 2, mBoundingBox.Top);
        }
        /// <summary>
        /// Request that the object do an Action, if properly implemented.    
        /// </summary>
        /// <returns>True to indicate to the originator their action was successful</returns>
        public bool RequestAction()
        {
            return true;
        }

        /// <summary>
        /// Unknown names are ignored here, unlike changeAnimationSequence, which throws.
        /// mCurAnimation must be non-null before the first call.
        /// </summary>
        public void SetAnimation(string name, bool start)
        {
            if (mAnimations.ContainsKey(name))
            {
                mCurAnimation.Stop();
                mCurAnimation = mAnimations[name];
                mCurAnimation.Reset();
                if (start)
                {
                    mCurAnimation.Start();
                }
            }
        }

        /// <summary>
        /// Property to find out the unit's current active ability
        /// </summary> 
        /// <returns>Reference to currently active ability or null.</returns>
        public Ability ActiveAbility
        {
            get { return mActiveAbility; }
        }

        /// <summary>
        /// Property to find out the unit's Abilities
        /// </summary> 
        /// <returns>Reference to the unit's Abilities.</returns>
        public Dictionary<string, Ability> Abilities
        {
            get { return mAbilities; }
        }

        /// <summary>
        /// Property to find out if the unit can be stunned
        /// </summary> 
        /// <returns>Flag indicating if unit can be stunned.</returns>
        public bool CanBeStunned
        {
            get { return mCanBeStunned; }
        }

        /// <summary>
        /// Property to find out if the unit can be knocked back
        /// </summary> 
        /// <returns>Flag indicating if unit can be knocked back.</returns>
        public bool CanKnockback
        {
            get { return mCanKnockback; }
        }

        /// <summary>
        /// Determine if the GameUnit can currently be attacked.
        /// </summary>
        /// <param name="source">The player requesting to attack this gameUnit.</param>
        /// <param name="ability">The ability the player wants to use to perform the attack.</param>
        /// <returns>Flag indicating if GameUnit can be attacked</returns>
        public virtual bool CanBeAttacked(GameUnit source, Ability ability)
        {
            // The base unit can always be attacked; subclasses narrow this.
            return true;
        } // End of CanBeAttacked


        /// <summary>
        /// Determine if the GameUnit can be hit by a projectile.
        /// </summary>
        /// <param name="projectile">The projectile being checked.</param>
        /// <returns>Flag indicating if GameUnit can be hit with this projectile.</returns>
        public virtual bool CanHitWithProjectile(Projectile projectile)
        {
            return true;
        } // End of CanHitWithProjectile

        /// <summary>
        /// Determine if the gameUnit has an animation that can be shown when it's hit
        /// </summary>
        /// <returns>Flag indicating if the unit has a "Flinch" animation</returns>
        public bool CanFlinch()
        {
            // Flinching depends only on whether an animation keyed "Flinch" was loaded.
            return mAnimations.ContainsKey("Flinch");
        }

        /// <summary>
        /// Applies the amount of damage to the unit.
        /// 
        /// This function will automatically apply in the amount of armor blocking, make sure unit is
        /// still alive, and invulnerability.
        /// </summary>
        /// <param name="amount">The amount of damage to apply.</param>
        /// <returns>The amount of damage applied. 0 if the GameUnit doesn't take damage.</returns>
        public virtual int DoDamage(int amount)
        {
            return DoDamage(amount, Vector2.Zero);
        }
        /// <summary>
        /// dmgDir is the attacker's facing; Vector2.Zero counts as coming from behind, so such hits
        /// can never be blocked.
        /// </summary>
        public virtual int DoDamage(int amount, Vector2 dmgDir)
        {
            // Invulnerable and dead units take no damage and 0 is returned, so callers show no
            // damage text.
            if (mInvulnerable)
            {
                return 0;
            }
            if (IsDead)
            {
                return 0;
            }
            
            //Player can block an attack
            bool hitFromBehind = (mDirection.X < 0) == (dmgDir.X < 0) || dmgDir.X == 0;
            // A block only works against a hit whose X direction opposes the unit's facing, i.e.
            // an attacker in front facing it.
            if (mState.State == (int)UNIT_STATE.BLOCK && !hitFromBehind)
            {
                bool blockStun = true;
                // On the "finalboss" level a block fails when rand.Next(100) is 61 to 99, about
                // 39% of the time, and the hit falls through to armor.
                if (mWorld.GetCurLevel().LevelId.Equals("finalboss"))
                {
                    // A new Random per call is seeded from the clock, so calls made close together
                    // can roll the same result.
                    Random rand = new Random();
                    if (rand.Next(100) > 60)
                    {
                        blockStun = false;
                    }
                }

                if (blockStun)
                {
                    Vector2 blockedTextPos = this.Position;
                    blockedTextPos.Y = this.GetBoundingBox().Y;
                    new StaticSpriteTextEffect(LADGame.Game, mWorld, "Blocked", blockedTextPos, new Vector2(0, -2), 0.7f, 1);
                    // A successful block costs no health and moves the unit to BLOCK_HIT; the
                    // armor and effects below are skipped.
                    mState.changeState((int)UNIT_STATE.BLOCK_HIT, 0);
                    return 0;
                }
            }
            
            // Armor is a flat reduction, floored at zero: 10 damage against 4 armor deals 6, and
            // against 12 armor deals 0.
            amount -= mArmor;
            if (amount < 0)
            {
                amount = 0;
            }

            //Check if any effects modify incoming damage
            foreach (Effect e in mCurEffects)
                if (e is IDefensiveModifierEffect)
                    amount = ((IDefensiveModifierEffect)e).ModifyIncomingDamage(amount);
            // Defensive effects run in list order on the already armored amount, and the result is
            // floored again so a modifier can never heal.
            if (amount < 0)
                amount = 0;

            // Health is clamped at 0 but the state is not set to DEAD here; the death transition
            // is left to other code.
            mCurHealth -= amount;

            if (mCurHealth <= 0)
            {
                mCurHealth = 0;
            }
                        
            // The returned value is the damage after reduction; MeleeAttackEffect subtracts it
            // from the raw value to show the blocked part.
            return amount;
        }

        public bool IsHitStunImmune()
        {
            return mIsHitStunImmune;
        }

        /// <summary>
        /// Kill the GameUnit.
        /// </summary>
        public override void Die()
        {
            // Effects are removed before the list is cleared so each one can undo what it applied
            // to the unit.
            mCurHealth = 0;

            foreach (Effect e in mCurEffects)
            {
                e.RemoveEffect();
            }
            mCurEffects.Clear();
            mState.forceStateChange((int)(UNIT_STATE.DEAD));
        }

        /// <summary>
        /// Property to find out the unit's current health.
        /// </summary> 
        /// <returns>Integer representing the unit's current life meter. 0 indicates the unit is dead.</returns>
        public int Health
        {
            get { return mCurHealth; }

        }

        /// <summary>
        /// Property to find out the unit's maximum health.
        /// </summary> 
        /// <returns>Integer representing the maximum life the unit can have.</returns>
        public int MaxHealth
        {
            get { return mMaxHealth; }

        }

        /// <summary>
        /// Property to reset the unit's health (used for checkpoints)
        /// </summary> 
        public void ResetHealth()
        {
            mCurHealth = mMaxHealth;
        }

        /// <summary>
        /// Property to adjust the unit's health. A positive value will increase the health. A 
        /// negative value will decrease the health. Kills the unit if it's set to 0.
        /// </summary> 
        public void AdjustHealth(int amt)
        {
            // Results at or below 0 clamp to 0 and set DEAD. Healing caps at mMaxHealth.
            mCurHealth += amt;
            if (mCurHealth <= 0)
            {
                mCurHealth = 0;
                mState.forceStateChange((int)(UNIT_STATE.DEAD));
            }
            if (mCurHealth > mMaxHealth)
            {
                mCurHealth = mMaxHealth;
            }
        }

        /// <summary>
        /// Method to revive the GameUnit (used for checkpoints)
        /// </summary>
        public void Revive()
        {
            // forceStateChange is used so revival works from DEAD, which a normal transition may
            // refuse; health is refilled afterwards.
            mState.forceStateChange((int)UNIT_STATE.ALIVE);
            ResetHealth();
        }

        /// <summary>
        /// Check if the GameUnit is moving.
        /// </summary>
        /// <returns>Flag indicating if the GameUnit is moving.</returns>
        public virtual bool IsMoving()
        {
            // Needs both a non-zero velocity and the MOVING state; velocity alone does not count
            // as moving.
            return (mVelocity.X != 0 || mVelocity.Y != 0) && mState.State == (int)(UNIT_STATE.MOVING);
        }

        /// <summary>
        /// Check if the GameUnit is stunned.
        /// </summary>
        /// <returns>Flag indicating if the GameUnit is stunned.</returns>
        public bool IsStunned()
        {
            // FLINCH counts as stunned, so a flinching unit also stops moving in UpdatePosition.
            return mState.State == (int)(UNIT_STATE.STUNNED) || mState.State == (int)(UNIT_STATE.FLINCH);
        }

        /// <summary>
        /// Set the GameUnit's X velocity. This also alters the X direction.
        /// </summary>
        /// <param name="x">The X value of the new velocity vector.</param>
        public void SetXVelocity(float x)
        {
            mVelocity.X = x;

            // A zero velocity leaves the direction unchanged, so a stopped unit keeps facing its
            // last way.
            if (x > 0)
            {
                mDirection.X = 1;
            }
            else if (x < 0)
            {
                mDirection.X = -1;
            }
        }

        /// <summary>
        /// Set the GameUnit's Y velocity. This also alters the Y direction.
        /// </summary>
        /// <param name="y">The Y value of the new velocity vector.</param>
        public void SetYVelocity(float y)
        {
            mVelocity.Y = y;

            if (y > 0)
            {
                mDirection.Y = 1;
            }
            else if (y < 0)
            {
                mDirection.Y = -1;
            }
        }

        /// <summary>
        /// Set the GameUnit's velocity. This also alters the direction.
        /// </summary>
        /// <param name="velocity">The new velocity vector.</param>
        public void SetVelocity(Vector2 velocity)
        {
            mVelocity = velocity;
            if (velocity.X > 0)
            {
                mDirection.X = 1;
            }
            else if (velocity.X < 0)
            {
                mDirection.X = -1;
            }

            if (velocity.Y > 0)
            {
                mDirection.Y = 1;
            }
            else if (velocity.Y < 0)
            {
                mDirection.Y = -1;
            }
        }

        public virtual void UpdatePosition()
        {
            if (IsStunned())
            {
                return;
            }

            // The step scales by game speed and the unit's speed modifier, e.g. speed 1, velocity
            // 4, modifier 0.5 moves 2 units.
            float newX = (mGame.mGameSpeed * mVelocity.X) * mMoveSpeedModifier;
            float newY = (mGame.mGameSpeed * mVelocity.Y) * mMoveSpeedModifier;

            // Verify the position is a valid character spot by snapping the position to the map.
            if (!mIgnoreWorldCollision)
            {
                // Walkable clamping is done on the position first, then the bounding box is
                // clamped to the world, and the position is rebuilt from the clamped box.
                mPosition = mWorld.ClampToWalkableWorld(mPosition, newX, newY);
            }
            else
            {
                mPosition.X += newX;
                mPosition.Y += newY;
            }
            SetBoundingBoxFromPosition();
            if (!NoClip)
            {
                mBoundingBox = mWorld.ClampBoundingBoxToWorld(mBoundingBox);
            }
            SetPositionFromBoundingBox();

            // Normalizing keeps the direction at unit length once both axes have been set to plus
            // or minus 1.
            mDirection.Normalize();
        } // End of UpdatePosition

        protected void UpdateAbilities(GameTime gameTime)
        {
            foreach (KeyValuePair<string, Ability> entry in mAbilities)
            {
                // Null entries are allowed in the ability map and are skipped.
                if (entry.Value != null)
                {
                    entry.Value.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Update the GameUnit's AI for the frame which has passed.
        /// </summary>
        public override void Run(GameTime gameTime)
        {
            if (this.IsMoving())
            {
                UpdatePosition();
            }
            
            //Update whether the unit is hit-stun immune if the unit can be hitStunImmune
            if (mIsHitStunImmune && mLastHitStun == 0)
            {
                mLastHitStun = gameTime.TotalGameTime.TotalSeconds;
            }
            if (mIsHitStunImmune)
            {
                // Immunity lasts HIT_STUN_IMMUNITY_DELAY seconds (2 by default) of total game
                // time.
                if (gameTime.TotalGameTime.TotalSeconds - mLastHitStun >= HIT_STUN_IMMUNITY_DELAY)
                {
                    mIsHitStunImmune = false;
                }
            }
            // Dead units skip ability and effect updates but Think still runs, so death behaviour
            // can live in Think.
            if (!IsDead)
            {
                // Update Abilities first just in case we want to Update the GameUnit
                UpdateAbilities(gameTime);
                UpdateEffects(gameTime);
            }

            Think(gameTime);
        } // End of Run

        public virtual bool changeAnimationSequence(string newSequenceName)
        {
            // Validate the new animation sequence exists
            if (mAnimations.ContainsKey(newSequenceName))
            {
                // New animation is already current, so just exit
                if (mCurAnimation == mAnimations[newSequenceName])
                {
                    // Returns false without restarting when the sequence is already playing, so
                    // repeated calls each frame don't rewind it.
                    return false;
                }

                // Valid animation sequence, so set it as active animation
                mCurAnimation.Stop();
                // The old animation is reset before the switch so it starts from its first frame
                // the next time it is chosen.
                mCurAnimation.Reset();
                mCurAnimation = mAnimations[newSequenceName];
                mCurAnimation.Start();
                return true;
            }
            else
            {
                // New Animation does not exist, throw exception
                throw (new System.Exception("Animation Sequence " + newSequenceName + " cannot be found!"));
            }
        }
        public virtual bool changeAnimationSequence(Animation animation)
        {
            if (animation != null)
            {
                if (mCurAnimation == animation)
                {
                    return false;
                }
                mCurAnimation.Stop();
                mCurAnimation.Reset();
                mCurAnimation = animation;
                mCurAnimation.Start();
                return true;
            }
            else
            {
                throw (new System.Exception("Animation is null!"));
            }
        }

        /// <summary>
        /// Called by GameWorld during Draw phase to determine if object is
        /// visible on screen to decide if to submit to the render list.
        /// </summary>
        public override void DrawShadow()
        {
            Rectangle vp = mWorld.Viewport;
            // The shadow is skipped when the unit's position lies outside the viewport; positions
            // are converted to screen space by subtracting the viewport origin.
            if (vp.Contains((int)mPosition.X, (int)mPosition.Y))
            {
                Vector2 posRelativeToWorld = mPosition;
                posRelativeToWorld.X -= vp.X;
                posRelativeToWorld.Y -= vp.Y;

                int width = mShadowSprite.Width;
                int height = mShadowSprite.Height;
                
                // Centres the sprite drawn at 0.33 scale: a 96-pixel width shifts it by 0.33 * 48
                // = 15.84.
                posRelativeToWorld.X -= 0.33f * (width / 2);
                posRelativeToWorld.Y -= 0.33f * (height / 2);

                mShadowSprite.Draw(posRelativeToWorld, SpriteEffects.None, 0.33f); 
            }
        } 

        /// <summary>
        /// Draws the object. This function is called by GameWorld during a
        /// render pass to actually send the sprite to the screen.
        /// </summary>
        public override void Draw()
        {
            // Set the sprite's horizontal orientation based upon the object's X direction.
            SpriteEffects spriteEffect = SpriteEffects.None;

            // mSpriteFlipInitialXDir marks art that faces left, so the flip is used when moving
            // right instead of left.
            if (mSpriteFlipInitialXDir)
            {
                if (mDirection.X > 0)
                {
                    spriteEffect = SpriteEffects.FlipHorizontally;
                }
            }
            else
            {
                if (mDirection.X < 0)
                {
                    spriteEffect = SpriteEffects.FlipHorizontally;
                }
            }

            Rectangle vp = mWorld.Viewport;
            // NoClip objects are drawn even when their position is outside the viewport.
            if (vp.Contains((int)mPosition.X, (int)mPosition.Y) || NoClip)
            {
                Vector2 posRelativeToWorld = mPosition;
                posRelativeToWorld.X -= vp.X;
                posRelativeToWorld.Y -= vp.Y;

                float opacity = 1.0f;
                if (this is Player)
                {
                    // Players draw at half opacity when invisible or invulnerable, except that
                    // invulnerability is not faded in VengefulDeathMode.
                    if (!IsVisible || (!((Player)this).VengefulDeathMode && mInvulnerable))
                    {
                        opacity = 0.5f;
                    }
                }
                else if (!IsVisible)
                {
                    opacity = 0.5f;
                }

                // Display the object's Animation.
                if (!IsDead || (IsDead && mAnimations.ContainsKey("Die")))
                {
                    mCurAnimation.Draw(posRelativeToWorld, spriteEffect, opacity);
                }
            }

        } // End of Draw
    } // End of class GameUnit
} // End of namespace Life_After_Death_Windows_Client
