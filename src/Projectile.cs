using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using SpriteSheetRuntime;
using System.Globalization;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// A projectile moves by its velocity each Run, dies on leaving the world, timing out or
    /// hitting, and applies its configured hit effects. All tuning comes from ProjectileConfig
    /// properties, and a missing key falls back to a default.
    /// </summary>
    public class Projectile : GameObject, ICollidable, Drawable   
    {
        // indicates whether this projectile is dead or alive
        public static readonly int PROJECTILE_STATE_DEAD = 0;
        public static readonly int PROJECTILE_STATE_ALIVE = 1;
        public static Dictionary<string, ProjectileConfig> ProjectileConfigs;

        protected GameObject mOwner; // the owner of this projectile (e.g. it could have been shot by an enemy, the player, etc.)
        protected Ability mSourceAbility; // the ability (if any) that led to the creation of this projectile

        // configuration for this projectile
        private ProjectileConfig mConfig;
        // config for the effects of this projectile on hit
        protected List<Effect.EffectConfig> mHitEffects;
        // save the properties found in the projectile XML config
        protected Dictionary<string, string> mProperties;

        protected Vector2 mStartPosition;
        protected Vector2 mSourcePosition;
        protected int mDamageAmount; // how much damage this projectile does
        protected int mMoveSpeed; // how quickly this projectile moves (pixels per frame)
        protected float mDuration; // duration of this projectile; sticks around forever if not specified
        protected double mStartTime; // when the projectile was created, to calculate duration
        protected List<GameObject> mHitHistory; // track the list of hits for this projectile
        protected float mMaxDistance; // maximum distance the projectile can travel. after that distance, the projectile dies
        protected float mGravity; // projectile gravity (like for pillar's blast)
        protected bool mDestroyOnHit; // whether projectile should be destroyed/die when it hits something
        protected int mMaxHits;
        protected int mNumHits;
        protected bool mShowFireAnimation; // whether we should display a fire animation when we are created
        protected SoundEffectInstance mMoveSoundEffect;

        public GameObject Owner {
            get { return mOwner; }
        }

        // stores the original target at which this projectile was aimed (only for hacks)
        public Rectangle Target { get; set; }

        public bool FlipVertical { get; set; }

        /// <summary>
        /// Shows the fire animation only when showFireAnimation is true. The projectile starts with
        /// an empty property bag.
        /// </summary>
        public Projectile(LADGame game, World world, Vector2 position, 
            Vector2 direction, GameObject owner, ProjectileConfig configXML, 
            bool showFireAnimation) : base(game, world)
        {
            init(game, world, position, direction, owner, configXML, showFireAnimation,
                new Dictionary<string, string>());
        }

        public Projectile(LADGame game, World world, Vector2 position, Vector2 direction, GameObject owner, ProjectileConfig configXML)
            :base(game, world)
        {
            
            init(game, world, position, direction, owner, configXML, true, new Dictionary<string, string>());
        }

        /// <summary>
        /// The config must provide a "Move" animation, and each animation's sprite sheet key must
        /// exist in Sprites, or the lookups throw. Numbers are parsed with the invariant culture so
        /// "0.5" reads the same under every locale.
        /// </summary>
        private void init(LADGame game, World world, Vector2 position, Vector2 direction, 
            GameObject owner, ProjectileConfig configXML, bool showFireAnimation, Dictionary<string, string> initialProps)
        {
            mGame = game;
            mWorld = world;
            mOwner = owner;
            if (mOwner != null) mSourcePosition = mOwner.Position;

            mType = GameObjectType.Projectile;

            mConfig = configXML;

            mStartTime = 0.0;
            mNumHits = 0;
            mMaxHits = 0;
            mShowFireAnimation = showFireAnimation;
            mMoveSoundEffect = null;
            mSourceAbility = null;
            FlipVertical = false;

            // store the default sprite sheet
            mSpriteSheets = new Dictionary<string, SpriteSheetRuntime.SpriteSheet>();
            foreach (KeyValuePair<string, Dictionary<string, string>> kvp in configXML.Sprites) {
                SpriteSheet s = game.Content.Load<SpriteSheet>(kvp.Value ["file"]);
                mSpriteSheets.Add (kvp.Key, s);
            }
            

            // go through the animation configurations and create the animations for this projectile
            mAnimations = new Dictionary<string, Animation>();
            foreach (KeyValuePair<string, Dictionary<string, string>> kvp in configXML.Animations)
            {
                Vector2 origin = new Vector2();
                origin.X = float.Parse(kvp.Value["originX"], CultureInfo.InvariantCulture);
                origin.Y = float.Parse(kvp.Value["originY"], CultureInfo.InvariantCulture);

                Animation a = new Animation(kvp.Key, mSpriteSheets[kvp.Value["spriteSheet"]], game.SpriteBatch, int.Parse(kvp.Value["startFrame"]),
                    int.Parse(kvp.Value["endFrame"]), float.Parse(kvp.Value["fps"], CultureInfo.InvariantCulture), 
                    float.Parse(configXML.Sprites[kvp.Value["spriteSheet"]]["scale"], CultureInfo.InvariantCulture), bool.Parse(kvp.Value["repeat"]), 
                    bool.Parse(kvp.Value["holdLastFrame"]), origin);

                mAnimations.Add(kvp.Key, a);
            }

            mGravity = configXML.Properties.ContainsKey("Gravity") ? float.Parse(configXML.Properties["Gravity"], CultureInfo.InvariantCulture) : 0.0F;
            // Only non-arcing projectiles are flattened. A null or non-unit owner counts as not
            // moving.
            if (mGravity == 0.0F) {
                // if the owner isn't moving, and isn't an enemy, projectile should remain horizontal
                if (!(mOwner is GameUnit && ((GameUnit)mOwner).IsMoving()) && !(mOwner is FinalBossEnemy)) {
                    direction.Y = 0;

                    // in case the projectile is originating at the center (0,0) position of the player/gameunit,
                    // go ahead and fire it to the right (use a default)
                    if (direction.X == 0) 
                        direction.X = 1;
                    
                    
                }

                // Special logic for handling enemy projectiles, forcing them to be more horizonal
                if ((mOwner is Enemy) && !(mOwner is FinalBossEnemy)) {
                    direction.Y = 0;
                    // Fractional X is pushed to a full unit. For example, 0.3 becomes 1, so a
                    // flattened enemy shot still moves at the full MoveSpeed.
                    if ((direction.X > 0) && (direction.X < 1))
                        direction.X = 1;
                    else if ((direction.X < 0) && (direction.X > -1))
                        direction.X = -1;
                    
                }
            }
            

            mDirection = direction;
            mMoveSpeed = configXML.Properties.ContainsKey("MoveSpeed") ? int.Parse(configXML.Properties["MoveSpeed"]) : 1;
            mDamageAmount = configXML.Properties.ContainsKey("DamageAmount") ? int.Parse(configXML.Properties["DamageAmount"]) : 0;
            mDuration = configXML.Properties.ContainsKey("Duration") ? float.Parse(configXML.Properties["Duration"], CultureInfo.InvariantCulture) : 0.0F;

            // initial animation for the projectile is its "moving" animation
            mCurAnimation = mAnimations["Move"];
            mState.changeState(PROJECTILE_STATE_ALIVE);
            mPosition = position;
            mStartPosition = position;
            mMaxDistance = configXML.Properties.ContainsKey("MaxDistance") ? float.Parse(configXML.Properties["MaxDistance"], CultureInfo.InvariantCulture) : 0.0F;
            mVelocity = new Vector2(0, 0);

            // Explicit velocity overrides direction * MoveSpeed. X takes the sign of the
            // direction, while Y is absolute, so a positive VelocityY moves down the screen.
            if (configXML.Properties.ContainsKey("VelocityX") || configXML.Properties.ContainsKey("VelocityY"))
            {
                mVelocity = new Vector2(0,0);
                if (configXML.Properties.ContainsKey("VelocityX"))
                {
                    mVelocity.X = direction.X * float.Parse(configXML.Properties["VelocityX"], CultureInfo.InvariantCulture);
                }
                if (configXML.Properties.ContainsKey("VelocityY"))
                {
                    mVelocity.Y = float.Parse(configXML.Properties["VelocityY"], CultureInfo.InvariantCulture);
                }
                
            }

            // The random range only needs a complete X pair or a complete Y pair, but only X is
            // randomized. Min 2, max 6 and direction.X -1 give an X between -6 and -2.
            if ((configXML.Properties.ContainsKey("MinVelocityX") && configXML.Properties.ContainsKey("MaxVelocityX") ||
                (configXML.Properties.ContainsKey("MinVelocityY") && configXML.Properties.ContainsKey("MaxVelocityY"))))
            {
                Random r = new Random();
                float min = 0.0F;

                if (configXML.Properties.ContainsKey("MinVelocityX"))
                {
                    min = float.Parse(configXML.Properties["MinVelocityX"], CultureInfo.InvariantCulture);
                }

                float max = 0.0F;
                if (configXML.Properties.ContainsKey("MaxVelocityX"))
                {
                    max = float.Parse(configXML.Properties["MaxVelocityX"], CultureInfo.InvariantCulture);
                }

                mVelocity.X = direction.X * (min + (float)(r.NextDouble() * (max - min)));
            }

            // This is the fallback when no velocity keys are set, or when they all evaluate to
            // zero.
            if (mVelocity.X == 0 && mVelocity.Y == 0)
            {
                mVelocity = direction * mMoveSpeed;                
            }

            mBoundingBox = new Rectangle();

            mCollidable = configXML.Properties.ContainsKey("Collidable") ? bool.Parse(configXML.Properties["Collidable"]) : true;
            mDestroyOnHit = configXML.Properties.ContainsKey("DestroyOnHit") ? bool.Parse(configXML.Properties["DestroyOnHit"]) : true;

            // A MaxHits of 0 means unlimited hits.
            mMaxHits = configXML.Properties.ContainsKey("MaxHits") ? int.Parse(configXML.Properties["MaxHits"]) : 0;
            mHitHistory = new List<GameObject>();

            mProperties = new Dictionary<string, string>();

            mBoundingBox.Width = (configXML.Properties.ContainsKey("BoundingBoxWidth") ? int.Parse(configXML.Properties["BoundingBoxWidth"]) : 0);
            mBoundingBox.Height = (configXML.Properties.ContainsKey("BoundingBoxHeight") ? int.Parse(configXML.Properties["BoundingBoxHeight"]) : 0);

            
            
            // Width and height must be set before this call, because the box is centred on
            // mPosition from them.
            SetBoundingBoxFromPosition();

            mCurAnimation.Start();

            // if we should show a firing animation, show it now
            if (mShowFireAnimation && mAnimations.ContainsKey("Fire")) {
                AnimatedEffect a = new AnimatedEffect(game, mWorld, mAnimations["Fire"], mPosition, 
                    direction, AnimatedEffect.AnimatedEffectType.AnimatedSprite);
                    mWorld.AddGameObject(a);
            }

            // The list is shared with the config and is not copied.
            mHitEffects = configXML.HitEffects;
        }

        // accessor for the damage amounts for a projectile
        public int DamageAmount {
            get { return mDamageAmount; }
            set { mDamageAmount = value; }
        }

        public void SetProperty(string name, string value) {
            mProperties[name] = value;
        }

        public string GetProperty(string name) {
            if (!mProperties.ContainsKey (name))
                return "";

            return mProperties [name];
        }

        // check whether this projectile is dead (or alive)
        public bool IsDead()
        {
            // A dead projectile keeps running only to play out its die animation.
            return (mState.State == PROJECTILE_STATE_DEAD);
        }

        // kill this projectile
        public virtual void Die()
        {
            // State changes before the animation swap, so Run and Draw treat the projectile as
            // dead on the next frame.
            mState.changeState(PROJECTILE_STATE_DEAD);
            mCurAnimation.Stop();

            // go ahead and show the "die" animation too
            if (mAnimations.ContainsKey("Die"))
            {
                mCurAnimation = mAnimations["Die"];
                mCurAnimation.Start();
            }
            
            // if there's a move sound effect, stop the sound effect too
            if (mMoveSoundEffect != null && mMoveSoundEffect.State == SoundState.Playing) {
                mMoveSoundEffect.Stop();
            }
        }

        private void addTargetToHitHistory (GameObject target)
        {
            if (!mHitHistory.Contains (target))
                mHitHistory.Add (target);
        }

        public void SetSourceAbility(Ability a)
        {
            mSourceAbility = a;
        }

        public Ability GetSourceAbility()
        {
            return mSourceAbility;
        }

        /////////////////////////// Handing taking damage ////////////////////////////
        // tell the projectile that it hit something (or a collection of somethings)
        public void Hit(List<GameObject> targets) {
            // just assume hitGround is false
            Hit(targets, false); 
        }
        /// <summary>
        /// Each effect rolls its own trigger chance. Targets may be widened to units within the
        /// effect's Range. mNumHits increases once per call, not once per target.
        /// </summary>
        public void Hit(List<GameObject> targets, bool hitGround)
        {
            bool hasHit = false;

            // if we have not yet hit our maximum number of targets, continue processing the hit. otherwise, ignore projectile hit
            if (mMaxHits == 0 || (mMaxHits > 0 && (mNumHits < mMaxHits))) { 
                foreach (Effect.EffectConfig effConfig in mHitEffects) {
                    double rand = LADGame.Game.RandomNumber.NextDouble();

                    // some effects only apply when the projectile hits the ground
                    bool hitGroundOnly = effConfig.Properties.ContainsKey ("HitGroundOnly") && effConfig.Properties ["HitGroundOnly"].Equals ("true");

                    // A TriggerChance of 1 always applies and 0 almost never does. For example,
                    // 0.25 applies when the roll is at most 0.25.
                    if (effConfig.TriggerChance < rand) {
                        continue; // move on to the next effect
                    }

                    if (hitGroundOnly && !hitGround) {
                        continue;
                    }

                    // hit probability is good; continue with effect creation
                    
                    Effect e = Effect.CreateEffect(effConfig, mWorld);

                    float range = 0.0F;
                    if (effConfig.Properties.ContainsKey ("Range"))
                        range = float.Parse (effConfig.Properties ["Range"], CultureInfo.InvariantCulture);

                    // check if target groups contains player, in which case we only want to handle the hit if the target is the player.
                    // in this block, we will redefine the "targets" list to be the player only.
                    bool targetPlayer = false;
                    if (effConfig.Properties.ContainsKey ("TargetPlayer") && effConfig.Properties ["TargetPlayer"].Equals ("true"))
                        targetPlayer = true;
                
                    if (!targetPlayer) {
                        // if there's no target already specified, use all units within range as targets
                        if (targets.Count == 0 || (range > 0)) {
                            List<GameUnit> g = mWorld.FindUnitsWithinRange (mPosition, range);

                            // add the output of findUnitsWithinRange into the exisiting targets
                            foreach (GameUnit unit in g) {
                                if (!targets.Contains (unit))
                                    targets.Add (unit);
                            }
                        }
                    
                    } 

                    // allow for setting the damage for this attack
                    if (mDamageAmount > 0) {
                        e.SetProperty ("Damage", "" + mDamageAmount);
                    }

                    // set our properties based on the hit location of this projectile
                    e.SetProperty ("ProjectileDirectionX", "" + mDirection.X);
                    e.SetProperty ("ProjectileDirectionY", "" + mDirection.Y);
                    e.SetProperty ("ProjectileHitX", "" + mPosition.X);
                    e.SetProperty ("ProjectileHitY", "" + mPosition.Y);
                
                    e.SetSource (mOwner);

                    List<GameObject> dupList = new List<GameObject> ();

                    // if target is not the player only, then use the list of potential targets from above.
                    // if target is only the player, then we need to add the player to the target list now as the dupList below consumes the target list.
                    if (!targetPlayer) {

                        foreach (GameObject go in targets) {

                            // received a hit. set damaged color phasing
                            bool willDmg = true;
                            // Only unit-on-unit hits can do damage. Any other target is dropped
                            // from dupList.
                            if ((mOwner is GameUnit) && (go is GameUnit) && !(go is SafePointCrystal) && !(go is AnimatedEffect))
                            {
                                if (!((GameUnit)go).CanHitWithProjectile(this))
                                {
                                    willDmg = false;

                                    Vector2 pos = go.Position;
                                    pos.Y = go.GetBoundingBox().Y;
                                    // The "Immune" text is placed at the top of the target's
                                    // bounding box and floats up by 2 each step.
                                    new StaticSpriteTextEffect (LADGame.Game, mWorld, "Immune", pos, new Vector2 (0, -2), 0.8F, 1f);
                                }

                                ((GameUnit)go).HitByAttack = true;
                                hasHit = true;
                            } else
                            {
                                willDmg = false;
                            }

                            if (willDmg)
                                dupList.Add(go);
                        }


                        // the add/remove operations done in applyEffect on targets is avoiding duplicates, so
                        // iterate through a duplicate of the list that we pass in
                        foreach (GameObject obj in dupList) {
                            addTargetToHitHistory(obj);

                        }

                    }
                    // this is the special processing for the "target player only cases", where the resulting target is the player
                    else {
                        Player player = mWorld.GetPlayer ();
                        // if range is specified, make sure the player is within range before adding to our list
                        if (range > 0 && Vector2.Distance (mPosition, player.Position) <= range) {
                            dupList.Add (player);
                        }
                        // if range is 0, then effect can be applied regardless of distance
                        else if (range == 0) {
                            dupList.Add (player);
                        }
                            
                    }
                    

                    e.SetTargets (dupList);


                    // pass in the AbilityCharge to know how to be cost effective with defensive modifiers (e.g. aerie)
                    if (effConfig.Properties.ContainsKey("InheritCharge") && effConfig.Properties["InheritCharge"].Equals("true")
                        && mProperties.ContainsKey("AbilityCharge")) 
                    {
                        e.SetProperty("AbilityCharge", mProperties["AbilityCharge"]);
                    }


                    e.ApplyEffect();

                    // Handle updating the effects of the producjtile
                    if (dupList.Count > 0) {

                        hasHit = true;

                    } else if (Target.Width > 0) {
                        if (Target.Contains ((int)this.mPosition.X, (int)this.mPosition.Y))
                            hasHit = true;
                    }
                }
            }


            // in any case, show the hit animation if we are supposed to
            if (mAnimations.ContainsKey("Hit") && hasHit != false) {
                // The hit effect is oriented along the normalized velocity. A zero velocity would
                // normalize to NaN.
                Vector2 a = this.mVelocity;
                a.Normalize();
                AnimatedEffect ae = new AnimatedEffect(mGame, mWorld, mAnimations["Hit"], this.mPosition, a);
                mWorld.AddGameObject(ae);
            }
            else if (hitGround && mAnimations.ContainsKey("HitGround"))
            {
                Vector2 a = this.mVelocity;
                a.Normalize();
                AnimatedEffect ae = new AnimatedEffect(mGame, mWorld, mAnimations["HitGround"], this.mPosition, a);
                mWorld.AddGameObject(ae);
            }


            // play the sounds on this projectile a bit risky, but can't play null...
            if (hitGround && mConfig.Properties.ContainsKey("HitGroundSound"))
                SoundManager.Controller.PlaySound(mConfig.Properties["HitGroundSound"]);
            else if (mConfig.Properties.ContainsKey("HitSounds"))
            {
                // One sound is picked at random from the comma-separated list. For example,
                // "a,b,c" gives each a one-in-three chance.
                string[] hitSounds = mConfig.Properties["HitSounds"].Split(',');
                int randIndex = mGame.RandomNumber.Next(hitSounds.Length);
                SoundManager.Controller.PlaySound (hitSounds[randIndex]);
            }
            else if (mConfig.Properties.ContainsKey ("HitSound"))
                SoundManager.Controller.PlaySound (mConfig.Properties ["HitSound"]);

            mNumHits++;

            // if set to die on hit or we hit the maximum number of allowed hits, die
            if (mDestroyOnHit || (mMaxHits > 0 && (mNumHits == mMaxHits)))
            {
                Die ();
            }
        }                    

        /// <summary>
        /// Override method to determine whether the input ICollidable object has any type of relevant
        /// collision with the owner of this collider.
        /// </summary>
        /// <param name="target">the ICollidable target that we may be colliding with</param>
        /// <returns>whether the projectile is colliding with the target</returns>
        public override bool CheckCollision(ICollidable target)
        {
            // projectiles flagged with Target deal damage at a point and do not act like a regular Projectile
            if (Target.Width > 0)
                return false;

            // to prevent projectile chaining (and other silly behaviors), we will not detect collisions with other projectiles
            if ((target is Projectile) || (target is SafePointCrystal) || (target is LavaPuddle))
                return false;			

            // to prevent friendly fire, we won't have projectiles hit the other enemies on their side
            if ((mOwner is Enemy) && (target is Enemy))
                return false;			

            // Both boxes are in world coordinates.
            return target.GetBoundingBox().Intersects(mBoundingBox);           
        }

        /// <summary>
        /// Handle the case in which the projectile has hit the target object. Allow the projectile to store
        /// information regarding the other object and perform some action.
        /// </summary>
        /// <param name="other">the object that this projectile has hit</param>
        public override void OnCollision(ICollidable other)
        {
            // handle if the other object is a solid object and we are moving towards it
            if (!this.IsDead() && other != this.mOwner && !mHitHistory.Contains((GameObject)other))
            {
                List<GameObject> targets = new List<GameObject>();

                targets.Add((GameObject)other);
                Hit(targets);					
            }
        }

        public override void SetBoundingBoxFromPosition()
        {
            // The box is always centred horizontally. Its vertical anchor depends on
            // BoundingBoxVerticalAlign, which defaults to centre.
            mBoundingBox.X = (int)this.mPosition.X - mBoundingBox.Width / 2;

            if (mConfig.Properties.ContainsKey("BoundingBoxVerticalAlign") && mConfig.Properties["BoundingBoxVerticalAlign"].Equals("top")) {
                mBoundingBox.Y = (int)this.mPosition.Y;
            }
            else if (mConfig.Properties.ContainsKey("BoundingBoxVerticalAlign") && mConfig.Properties["BoundingBoxVerticalAlign"].Equals("bottom")) {
                mBoundingBox.Y = (int)this.mPosition.Y - mBoundingBox.Height;
            }
            else {
                mBoundingBox.Y = (int)this.mPosition.Y - mBoundingBox.Height / 2;
            }
            
        }

        /// <summary>
        /// This is the inverse of SetBoundingBoxFromPosition. The first Y assignment is always
        /// overwritten by the alignment branch below.
        /// </summary>
        public override void SetPositionFromBoundingBox()
        {
            mPosition.X = mBoundingBox.X + mBoundingBox.Width/2;
            mPosition.Y = mBoundingBox.Y + mBoundingBox.Height;

            if (mConfig.Properties.ContainsKey("BoundingBoxVerticalAlign") && mConfig.Properties["BoundingBoxVerticalAlign"].Equals("top")) {
                mPosition.Y = mBoundingBox.Y;
            }
            else if (mConfig.Properties.ContainsKey("BoundingBoxVerticalAlign") && mConfig.Properties["BoundingBoxVerticalAlign"].Equals("bottom")) {
                mPosition.Y = mBoundingBox.Bottom;
            }
            else {
                mPosition.Y =  mBoundingBox.Y + mBoundingBox.Height/2;
            }
        }

        /////////////////////////// Game Loop //////////////////////////////
        // main execution routine
        public override void Run(GameTime curTime)
        {
            if (IsDead())
            {
                mCurAnimation.Update(curTime);
                return;
            }

            // The start time is taken on the first Run rather than at construction, so Duration
            // counts from when the projectile first updates.
            if (mStartTime == 0.0)
            {
                mStartTime = curTime.TotalGameTime.TotalSeconds;
            }

            // first check if the projectile is out of range or has moved out of the world bounds;
            // at its maximum distance it hits what is there and dies, even if hits do not destroy it
            if (mMaxDistance > 0.0F && Vector2.Distance(mStartPosition, mPosition) >= mMaxDistance)
            {
                Hit(new List<GameObject>());
                Die();
                return;
            }

            if (!mWorld.IsInWorldBounds(mPosition)) {
                Die();
            }
            // check if its past the durations, then die
            else if (mDuration > 0.0F && curTime.TotalGameTime.TotalSeconds - this.mStartTime > mDuration)
            {
                Die ();
            }
            // also Hit if attacking point
            else if (Target.Width > 0 && Target.Contains ((int)this.mPosition.X, (int)this.mPosition.Y))
            {
                Hit (new List<GameObject> ());
            }
            else
            {
                // otherwise update the location of the projectile
                mPosition += Vector2.Multiply(mVelocity, mGame.mGameSpeed);

                // special case for pillar's blast where it is affected by gravity (it arcs)
                if (mGravity != 0.0F && mPosition.Y < mSourcePosition.Y) {
                    mVelocity.Y += mGravity;
                }
                else if (mGravity != 0.0F && (mPosition.Y > mSourcePosition.Y)) {
                    Hit(new List<GameObject>(), true); // true causes it call our special hitGround functionality							
                }

                SetBoundingBoxFromPosition();
            }

            // if there's a move sound effect, play that in case of other Run loop iteration
            if (mConfig.Properties.ContainsKey("MoveSound")) {
                // The sound is restarted whenever it stops, so a short clip loops for as long as
                // the projectile lives. Die stops it.
                if (mMoveSoundEffect == null) {
                    mMoveSoundEffect = SoundManager.Controller.PlaySound(mConfig.Properties["MoveSound"]);
                }
                else if (mMoveSoundEffect.State != SoundState.Playing) {
                    mMoveSoundEffect.Play();
                }
            }

            mCurAnimation.Update(curTime);
        }

        public void SetMoveVelocity(Vector2 velocity) {
            mVelocity = velocity;
        }

        /////////////////////////////// Draw Routine /////////////////////////////////////
        // draw the projectile
        public void Draw ()
        {
            SpriteEffects se = SpriteEffects.None;
            // A vertical flip takes priority, so a flipped projectile never also mirrors
            // horizontally.
            if (FlipVertical)
            {
                se = SpriteEffects.FlipVertically;
            }
            else if (mVelocity.X < 0) {
                se = SpriteEffects.FlipHorizontally;
            }

            // make sure the projectile is visible to user (if rendering a controlled gameview, e.g. splitscreen)
            Rectangle v = mWorld.Viewport;
            // The check uses the origin point only, so a sprite whose centre is just off-view is
            // not drawn at all.
            if (!v.Contains ((int)this.mPosition.X, (int)this.mPosition.Y))
                return;

            Vector2 ppos = this.mPosition;
            ppos.X -= v.X;
            ppos.Y -= v.Y;

            if (!IsDead() ||  (IsDead() && mAnimations.ContainsKey("Die")))
            {
                mCurAnimation.Draw(ppos, se);
            }
        }
		
    }
}
