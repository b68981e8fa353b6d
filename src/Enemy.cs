/*
 * Defines the base enemy, built entirely from an EnemyConfig, plus a static factory that picks a
 * subclass from the config's EnemyType string. The constructor loads sprite sheets and animations,
 * creates abilities and reads tuning values from the settings dictionary, falling back to the
 * class constants when optional keys are absent. Run checks the optional lifetime before calling
 * GameUnit.Run. Think maps the current state to an animation, then either gets a new AITicket from
 * the world's AIController when the current one has expired or uses the current one. Die spawns a
 * fading body effect when a "Die" animation exists, notifies the AI controller, plays a sound and
 * hands out death energy and random drops. SawBotEnemy and RangedEnemy each add one attack state
 * and play "Attack" in it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace Life_After_Death_Windows_Client {
    public class Enemy : GameUnit {
        #region Constants
        /// <summary>
        /// Fallback speeds and chase distance, used when the config omits MoveSpeed, ChaseSpeed,
        /// FleeSpeed or ChaseDistance.
        /// </summary>
        protected const int ENEMY_CHASE_SPEED = 3;
        protected const int ENEMY_FLEE_SPEED = 4;
        protected const int ENEMY_WANDER_SPEED = 1;
        protected const float ENEMY_CHASE_DISTANCE = 600f;
        /// <summary>
        /// Default for FleeChance when the config has none; it is also the value given to
        /// mFleeThreshold.
        /// </summary>
        protected const float ENEMY_FLEE_CHANCE = 0.25f;
        protected const float ENEMY_TURN_SPEED = 180f;
        #endregion
        #region Enums
        /// <summary>
        /// These share the integer state space of GAME_UNIT_STATE, starting at 8. NEXT (11) is the
        /// first free value, and both SawBotEnemy and RangedEnemy use it for their own attack
        /// state.
        /// </summary>
        public enum ENEMY_STATE { CHASE = 8, WANDER = 9, FLEE = 10, NEXT = 11 }
        #endregion
        #region Fields
        /// <summary>
        /// When false, Think leaves the current animation alone in the IDLE and ATTACK states
        /// instead of switching to "Idle".
        /// </summary>
        protected bool defaultIdle;
        /// <summary>
        /// The current AI action; Think replaces it with a new one from the AIController once it
        /// has expired.
        /// </summary>
        public AITicket Ticket;
        public Dictionary<string, object> AIState;
        protected float mUpdateInterval;
        protected float mChanceToHit;
        protected double mLastUpdate;
        protected double mSpawnTime;
        /// <summary>
        /// Seconds after the first Run at which the lifetime ends. A value of 0 turns the check
        /// off, and the constructor sets 0.
        /// </summary>
        protected double mLifetime;
        protected bool mDieOnLifetimeExpired;
        private float mHPMultiplier;
        private float mDamageMultiplier;
        protected Random mRand;
        public EnemyConfig mConfigXML;
        protected EnemyWaveController mController;
        public Dictionary<string, string> mSettings;
        public static Dictionary<string, EnemyConfig> EnemyConfigs;
        #endregion
        #region Properties
        public float mChaseDistance { get; protected set; }
        public int mDeathEnergy { get; protected set; }
        public int mMoveSpeed { get; protected set; }
        public int mChaseSpeed { get; protected set; }
        public int mFleeSpeed { get; protected set; }
        public bool mCoward { get; protected set; }
        public float mFleeChance { get; protected set; }
        public float mFleeThreshold { get; protected set; }
        public TimeSpan mCurRecoilTime { get; protected set; }
        public bool IsHitStunImmune {
            get { return mIsHitStunImmune; }
            set { mIsHitStunImmune = value; }
        }
        public double LastHitStun {
            get { return mLastHitStun; }
            set { mLastHitStun = value; }
        }
        public bool CanBeHitStunImmune {
            get { return mCanBeHitStunImmune; }
        }
        public bool LifetimeExpired { get; protected set; }
        public float HPMultiplier {
            get { return mHPMultiplier; }
            set { mHPMultiplier = value; }
        }
        public float DamageMultiplier {
            get { return mDamageMultiplier; }
            set { mDamageMultiplier = value; }
        }
        public EnemyConfig ConfigXML {
            get { return mConfigXML; }
        }
        #endregion
        #region Factory
        /// <summary>
        /// Matching is exact and case-sensitive, and a null EnemyType throws
        /// NullReferenceException. Any type not listed, including a misspelt one, becomes a plain
        /// Enemy.
        /// </summary>
        public static Enemy CreateEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller) {
            string enemyType = configXML.EnemyType;
            if (enemyType.Equals("ShieldDude")) {
                return new ShieldDudeEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("Dropship")) {
                return new DropshipEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("Heavy")) {
                return new HeavyEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("Ranged")) {
                return new RangedEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("Melee")) {
                return new MeleeEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("SawBot")) {
                return new SawBotEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("TortureBot")) {
                return new TortureBotEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("MagmaBot")) {
                return new MagmaBotEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("CorruptedHeavy")) {
                return new CorruptedHeavyEnemy(game, world, position, configXML, controller);
            }
            if (enemyType.Equals("FinalBoss")) {
                return new FinalBossEnemy(game, world, position, configXML, controller);
            }
            return new Enemy(game, world, position, configXML, controller);
        }
        #endregion
        #region Constructor(s)
        /// <summary>
        /// Required config keys: an "Idle" animation and the UpdateInterval and ChanceToHit
        /// settings. A missing one throws KeyNotFoundException, and a malformed number or boolean
        /// throws from Parse.
        /// </summary>
        public Enemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, configXML.MaxHealth) {
            mConfigXML = configXML;
            mSettings = mConfigXML.Settings;
            mController = controller;
            Ticket = new AITicket();
            Name = configXML.EnemyType;
            mRand = new Random();
            mSpawnTime = 0d;
            mLifetime = 0d;
            mDieOnLifetimeExpired = true;
            defaultIdle = true;

            // Sheets are stored under the config's sprite key, which is how each animation below
            // finds both its sheet and its scale.
            foreach (KeyValuePair<string, Dictionary<string, string>> sprite in configXML.Sprites) {
                SpriteSheetRuntime.SpriteSheet sheet = game.Content.Load<SpriteSheetRuntime.SpriteSheet>(sprite.Value["file"]);
                mSpriteSheets.Add(sprite.Key, sheet);
            }

            foreach (KeyValuePair<string, Dictionary<string, string>> anim in configXML.Animations) {
                Vector2 origin = new Vector2();
                // Invariant culture makes "1.5" parse the same way on systems that use a comma as
                // the decimal separator.
                origin.X = float.Parse(anim.Value["originX"], CultureInfo.InvariantCulture);
                origin.Y = float.Parse(anim.Value["originY"], CultureInfo.InvariantCulture);
                // Scale comes from the sprite sheet's entry, not the animation's, so every
                // animation on one sheet shares it.
                Animation animation = new Animation(anim.Key, mSpriteSheets[anim.Value["spriteSheet"]], game.SpriteBatch,
                    int.Parse(anim.Value["startFrame"]), int.Parse(anim.Value["endFrame"]),
                    float.Parse(anim.Value["fps"], CultureInfo.InvariantCulture),
                    float.Parse(configXML.Sprites[anim.Value["spriteSheet"]]["scale"], CultureInfo.InvariantCulture),
                    bool.Parse(anim.Value["repeat"]), bool.Parse(anim.Value["holdLastFrame"]), origin, bool.Parse(anim.Value["reverse"]));
                mAnimations.Add(anim.Key, animation);
            }
            mCurAnimation = mAnimations["Idle"];

            // Abilities are keyed by AbilityId, so two entries with the same id throw from Add.
            // The first one enumerated becomes the active ability that CanAttackPlayer measures
            // against.
            foreach (KeyValuePair<string, EnemyConfig.AbilityInfo> abilityInfo in configXML.Abilities) {
                Ability ability = Ability.CreateAbility(abilityInfo.Value.AbilityId, mWorld);
                mAbilities.Add(abilityInfo.Value.AbilityId, ability);
                if (mActiveAbility == null) {
                    mActiveAbility = ability;
                }
            }

            mPosition = position;
            mBoundingBox.Width = configXML.BoundingBox.Width;
            mBoundingBox.Height = configXML.BoundingBox.Height;
            SetBoundingBoxFromPosition();
            mDirection = new Vector2(1f, 0f);
            mState.changeState((int)GAME_UNIT_STATE.IDLE);

            mUpdateInterval = float.Parse(configXML.Settings["UpdateInterval"], CultureInfo.InvariantCulture);
            mLastUpdate = 0d;
            // Without CanFlee the enemy is never a coward, and without FleeChance it uses
            // ENEMY_FLEE_CHANCE (0.25).
            mCoward = configXML.Settings.ContainsKey("CanFlee") ? bool.Parse(configXML.Settings["CanFlee"]) : false;
            mFleeChance = configXML.Settings.ContainsKey("FleeChance") ? float.Parse(configXML.Settings["FleeChance"], CultureInfo.InvariantCulture) : ENEMY_FLEE_CHANCE;
            mFleeThreshold = ENEMY_FLEE_CHANCE;
            mReceivedDamage = false;
            mChanceToHit = float.Parse(configXML.Settings["ChanceToHit"], CultureInfo.InvariantCulture);
            // Health starts full: current and maximum both take MaxHealth.
            mCurHealth = mMaxHealth = configXML.MaxHealth;
            mDeathEnergy = configXML.DeathEnergy;

            if (configXML.Settings.ContainsKey("MoveSpeed")) {
                mMoveSpeed = int.Parse(configXML.Settings["MoveSpeed"]);
            } else {
                mMoveSpeed = ENEMY_WANDER_SPEED;
            }
            if (configXML.Settings.ContainsKey("ChaseSpeed")) {
                mChaseSpeed = int.Parse(configXML.Settings["ChaseSpeed"]);
            } else {
                mChaseSpeed = ENEMY_CHASE_SPEED;
            }
            if (configXML.Settings.ContainsKey("FleeSpeed")) {
                mFleeSpeed = int.Parse(configXML.Settings["FleeSpeed"]);
            } else {
                mFleeSpeed = ENEMY_FLEE_SPEED;
            }
            if (configXML.Settings.ContainsKey("ChaseDistance")) {
                mChaseDistance = float.Parse(configXML.Settings["ChaseDistance"], CultureInfo.InvariantCulture);
            } else {
                mChaseDistance = ENEMY_CHASE_DISTANCE;
            }
            // The hit-stun immunity, stun and knockback flags keep their inherited values unless
            // the config names them.
            if (configXML.Settings.ContainsKey("CanBeHitStunImmune")) {
                mCanBeHitStunImmune = bool.Parse(configXML.Settings["CanBeHitStunImmune"]);
            }
            if (configXML.Settings.ContainsKey("CanBeStunned")) {
                mCanBeStunned = bool.Parse(configXML.Settings["CanBeStunned"]);
            }
            if (configXML.Settings.ContainsKey("CanKnockback")) {
                mCanKnockback = bool.Parse(configXML.Settings["CanKnockback"]);
            }
            mCurAnimation.Start();

            AIState = new Dictionary<string, object>();
            // Unlike the bool.Parse settings above, this compares against the exact string "true",
            // so "True" leaves world collision on.
            mIgnoreWorldCollision = mConfigXML.Settings.ContainsKey("IgnoreWorldCollision") && mConfigXML.Settings["IgnoreWorldCollision"].Equals("true");
        }
        #endregion
        #region Method(s)
        /// <summary>
        /// Both range ends are inclusive. With MinRange 50 and MaxRange 200, distances of 50 and
        /// 200 allow an attack and 201 does not. A player who is not visible can never be attacked.
        /// </summary>
        public bool CanAttackPlayer(Player player) {
            if (!player.IsVisible) {
                return false;
            }
            float distance = Vector2.Distance(mPosition, player.Position);
            if (distance >= mActiveAbility.MinRange && distance <= mActiveAbility.MaxRange) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With RestrictAttacks set to "behind", only facing directions are compared, not
        /// positions. An enemy facing (1, 0) rejects a source facing (-1, 0) (dot -1) and accepts
        /// one facing (1, 0) or (0, 1) (dot 1 or 0). Any other setting, or none, accepts every
        /// attack.
        /// </summary>
        public override bool CanBeAttacked(GameUnit source, Ability ability) {
            if (mSettings.ContainsKey("RestrictAttacks") && mSettings["RestrictAttacks"].Equals("behind")) {
                float facing = Vector2.Dot(mDirection, source.Direction);
                if (facing < 0f) {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Current health divided by 10, times KillDifficultyMultiplier when set: 150 health with a
        /// multiplier of 2 gives 30.
        /// </summary>
        public float GetEstimatedKillTime() {
            float difficulty = 1f;
            if (mSettings.ContainsKey("KillDifficultyMultiplier")) {
                difficulty = float.Parse(mSettings["KillDifficultyMultiplier"], CultureInfo.InvariantCulture);
            }
            return mCurHealth / 10f * difficulty;
        }

        /// <summary>
        /// Same facing rule as CanBeAttacked, using the projectile's direction instead of the
        /// attacker's.
        /// </summary>
        public override bool CanHitWithProjectile(Projectile projectile) {
            if (mSettings.ContainsKey("RestrictAttacks") && mSettings["RestrictAttacks"].Equals("behind")) {
                float facing = Vector2.Dot(mDirection, projectile.Direction);
                if (facing < 0f) {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// In Vengeful Death mode each hit also adds 50 per point of damage to the player's death
        /// timer before the normal damage is applied; for example, 4 damage adds 200.
        /// mReceivedDamage stays set until Run clears it.
        /// </summary>
        public override int DoDamage(int amount, Vector2 dmgDir) {
            mReceivedDamage = true;
            GameState curGameState = mGame.CurGameState;
            if (curGameState is GameRunningState && ((GameRunningState)curGameState).GameMode == GameRunningState.GAME_MODE_VENGEFULDEATH) {
                this.World.GetPlayer().AddToDeathTimer(amount * 50);
            }
            return base.DoDamage(amount, dmgDir);
        }

        public override bool CheckCollision(ICollidable target) {
            // Projectiles not owned by the player are never reported as colliding with an enemy,
            // so enemy shots pass through other enemies.
            if (target is Projectile && ((Projectile)target).Owner != mWorld.GetPlayer()) {
                return false;
            }
            return base.CheckCollision(target);
        }

        public virtual void PlayDeathSound() {
            // Next(1, 6) excludes 6, so one of five sounds plays, enemy_death1 to enemy_death5.
            string soundName = "enemy_death" + mGame.RandomNumber.Next(1, 6);
            SoundManager.Controller.PlaySound(soundName);
        }

        public override void Die() {
            // The death animation is restarted and handed to a separate AnimatedEffect. That
            // effect fades out over the last 3.5 of its 5 seconds and is sorted by position,
            // leaving a fading body in the world.
            if (mAnimations.ContainsKey("Die")) {
                Animation deathAnimation = mAnimations["Die"];
                deathAnimation.Reset();
                AnimatedEffect deathEffect = new AnimatedEffect(mGame, mWorld, deathAnimation, mPosition, new Vector2(1f, 0f), AnimatedEffect.AnimatedEffectType.AnimatedSpriteFadeOut, 5f, 1.5f);
                deathEffect.EffectZOrdering = AnimatedEffect.EffectZOrder.SortPosition;
                mWorld.AddGameObject(deathEffect);
            }
            this.World.AIController.AIDie(Ticket, this);
            PlayDeathSound();
            if (mDeathEnergy > 0) {
                // When DirectAwardDeathEnergy is the exact string "true", the energy goes straight
                // to the player; otherwise a pickup is spawned where the enemy died.
                if (mConfigXML.Settings.ContainsKey("DirectAwardDeathEnergy") && mConfigXML.Settings["DirectAwardDeathEnergy"].Equals("true")) {
                    mWorld.GetPlayer().AdjustPowerLevel(GameUnit.GameUnitPower.DeathEnergy, mDeathEnergy);
                } else {
                    PowerupItem energyItem = new PowerupItem(mPosition, mGame, mWorld, "DeathEnergyGainPowerup");
                    mWorld.AddGameObject(energyItem);
                    // The pickup's PowerGainEffect Amount is overwritten after the item is added
                    // to the world, so picking it up grants this enemy's DeathEnergy.
                    energyItem.GetPowerupAbility().GetEffectConfig("PowerGainEffect").Properties["Amount"] = mDeathEnergy.ToString();
                }
            }
            // A drop needs both settings. The roll is in [0, 1) and passes when it is at or below
            // the chance, so 0.3 drops on about 30% of deaths and 1 always drops.
            if (mConfigXML.Settings.ContainsKey("DropPowerupChance") && mConfigXML.Settings.ContainsKey("DropPowerupPowerups")) {
                float dropChance = float.Parse(mConfigXML.Settings["DropPowerupChance"], CultureInfo.InvariantCulture);
                double roll = mGame.RandomNumber.NextDouble();
                if (roll <= dropChance) {
                    string powerupList = mConfigXML.Settings["DropPowerupPowerups"];
                    // Names are split on commas without trimming, so "A, B" yields " B" with a
                    // leading space. Each listed name is equally likely to be picked.
                    string[] powerups = powerupList.Split(new char[] { ',' });
                    int index = mGame.RandomNumber.Next(powerups.Length);
                    PowerupItem dropItem = new PowerupItem(mPosition, mGame, mWorld, powerups[index]);
                    mWorld.AddGameObject(dropItem);
                }
            }
            // GameUnit's own death handling runs last, after the effect, rewards and drops have
            // been created.
            base.Die();
        }

        protected override void Think(GameTime gameTime) {
            // Picks the animation for the current state. Any state without a case here, such as a
            // subclass's attack state, keeps whatever animation is already set.
            switch (mState.State) {
            case (int)GAME_UNIT_STATE.ALIVE:
                // ALIVE is only a passing state and turns into IDLE at once.
                mState.changeState((int)GAME_UNIT_STATE.IDLE);
                break;
            case (int)GAME_UNIT_STATE.DEAD:
                if (mAnimations.ContainsKey("Die")) {
                    changeAnimationSequence("Die");
                }
                break;
            case (int)GAME_UNIT_STATE.IDLE:
            case (int)GAME_UNIT_STATE.ATTACK:
                if (defaultIdle) {
                    changeAnimationSequence("Idle");
                }
                break;
            case (int)GAME_UNIT_STATE.MOVE:
            case (int)ENEMY_STATE.CHASE:
            case (int)ENEMY_STATE.WANDER:
            case (int)ENEMY_STATE.FLEE:
                changeAnimationSequence("Run");
                break;
            case (int)GAME_UNIT_STATE.FLINCH:
                changeAnimationSequence("Flinch");
                break;
            // Stunned and knocked-back enemies show the Idle animation.
            case (int)GAME_UNIT_STATE.STUNNED:
            case (int)GAME_UNIT_STATE.KNOCKBACK:
                changeAnimationSequence("Idle");
                break;
            }
            // An expired ticket is swapped for a new one from the AIController, and the new one is
            // not used until the next Think. Otherwise the current ticket acts now.
            if (Ticket.Expired) {
                Ticket = this.World.AIController.RequestAction(Name, Ticket, this, gameTime);
                return;
            }
            Ticket.Use(mGame, this, gameTime);
        }

        public override void Run(GameTime gameTime) {
            // The spawn time is taken on the first Run, so the lifetime counts from the enemy's
            // first update.
            if (mSpawnTime == 0d) {
                mSpawnTime = gameTime.TotalGameTime.TotalSeconds;
            }
            if (mLifetime > 0d) {
                // Once the lifetime has expired, LifetimeExpired is set on every later Run. With
                // mDieOnLifetimeExpired false, the enemy stays alive and only the public flag
                // reports it.
                if (gameTime.TotalGameTime.TotalSeconds - mSpawnTime >= mLifetime) {
                    LifetimeExpired = true;
                    if (mDieOnLifetimeExpired) {
                        Die();
                    }
                }
            }
            // mLastUpdate moves forward only when UpdateInterval seconds have passed and a roll of
            // at least 0.75 succeeds, about one chance in four per Run once the interval is due.
            double updateRoll = mRand.NextDouble();
            if (gameTime.TotalGameTime.TotalSeconds - mLastUpdate >= mUpdateInterval && updateRoll >= 0.75) {
                mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            }
            base.Run(gameTime);
            // These are cleared after GameUnit.Run, so mReceivedDamage and HitByAttack only
            // describe hits taken since the previous Run.
            mReceivedDamage = false;
            HitByAttack = false;
        }

        public override void Draw() {
            base.Draw();
        }

        /// <summary>
        /// Enemies keep no power pools: every power level reads as 0, and the set and adjust calls
        /// below do nothing.
        /// </summary>
        public override int GetPowerLevel(GameUnit.GameUnitPower powerType) {
            return 0;
        }

        public override void SetPowerLevel(GameUnit.GameUnitPower powerType, int amount) {
        }

        public override void AdjustPowerLevel(GameUnit.GameUnitPower powerType, int amount) {
        }

        public override int GetMaxPowerLevel(GameUnit.GameUnitPower powerType) {
            return 0;
        }

        /// <summary>
        /// Inclusive: a player exactly at the given range counts as within it.
        /// </summary>
        public bool IsPlayerWithinRange(float range) {
            Player player = this.World.GetPlayer();
            float distance = Vector2.Distance(player.Position, Position);
            if (distance <= range) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive, the same rule as CanAttackPlayer.
        /// </summary>
        public bool IsPlayerWithinRange(float minRange, float maxRange) {
            Player player = this.World.GetPlayer();
            float distance = Vector2.Distance(player.Position, Position);
            if (distance >= minRange && distance <= maxRange) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes into the reused mProjectileSpawnPos field: 30 units outside the bounding box on
        /// the facing side and 85 above the position. For example, facing right with Right 200 and
        /// Y 500 gives (230, 415).
        /// </summary>
        public override Vector2 GetProjectileSpawnPos() {
            if (mDirection.X < 0) {
                mProjectileSpawnPos.X = mBoundingBox.Left - 30;
            } else {
                mProjectileSpawnPos.X = mBoundingBox.Right + 30;
            }
            mProjectileSpawnPos.Y = mPosition.Y - 85;
            return mProjectileSpawnPos;
        }
        #endregion
    }
    class SawBotEnemy : Enemy {
       
        #region Enums
        //Sawbot only has melee
        public enum SAWBOT_ENEMY_STATE { MELEE = ENEMY_STATE.NEXT }
        #endregion
        #region Constructor(s)
        public SawBotEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML, controller) {
            mSpriteFlipInitialXDir = true; //for Saw boss saw, for some reason its sprite's neutral direction is towards -x, (when the direction vector is the same as current, it flips)
        }
        #endregion
        #region GameUnit Abstract
        protected override void Think(Microsoft.Xna.Framework.GameTime gameTime) {
            int curAIState = mState.State;
            // Sets "Attack" in the MELEE state before calling the base Think. The base switch has
            // no case for this value, so it leaves "Attack" in place and still runs the AI ticket.
            switch (curAIState) {
            case (int)SAWBOT_ENEMY_STATE.MELEE:
                changeAnimationSequence("Attack");
                break;
            default:
                break;
            }
            base.Think(gameTime);
        }
        #endregion
    }
    class RangedEnemy : Enemy
    {
        #region Enums
        public enum RANGED_ENEMY_STATE { ATTACK_RANGED = ENEMY_STATE.NEXT } 
        #endregion
        #region Constructor(s)
        public RangedEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML, controller) { }
        #endregion
        #region GameUnit Abstract
        protected override void Think(Microsoft.Xna.Framework.GameTime gameTime) {
            int curAIState = mState.State;
            switch (curAIState) {
            // Same pattern as SawBotEnemy: "Attack" is set here and survives the base Think, which
            // has no case for this state.
            case (int)RANGED_ENEMY_STATE.ATTACK_RANGED:
                changeAnimationSequence("Attack");
                break;
            }
            base.Think(gameTime);
        }
        #endregion
        #region Method(s)
        /// <summary>
        /// Same side offset as Enemy, but 80 above the position instead of 85.
        /// </summary>
        public override Vector2 GetProjectileSpawnPos() {
            if (mDirection.X < 0) {
                mProjectileSpawnPos.X = mBoundingBox.Left - 30;
            } else {
                mProjectileSpawnPos.X = mBoundingBox.Right + 30;
            }
            mProjectileSpawnPos.Y = mPosition.Y - 80;
            return mProjectileSpawnPos;
        } 
        #endregion
    }
}
