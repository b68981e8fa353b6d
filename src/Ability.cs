/*
 * Builds a runtime ability from an AbilityConfig, loading its sprite sheets and animations, and
 * decides on each call whether a source may use it on a list of targets. A use goes through Use.
 * Use finds targets when the list is empty and runs CanUse, which checks unit state, energy,
 * charges, game mode, cooldown, range and immunity. Use then pays the cost and either applies the
 * effects at once through DoUseAbility or queues them until the "Use" animation reaches a set
 * frame. Update must run every frame: it advances charging, fires a queued use and refreshes the
 * remaining cooldown that IsOnCooldown reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    public class Ability
    {
        public enum AbilityTypes
        {
            Default,
            MeleeAttack,
            RangedAttack,
            AoEAttack,
            Powerup
        }

        /// <summary>
        /// CanUse resets this to None at the start of each call and sets TargetImmune when at least
        /// one target refuses the attack.
        /// </summary>
        public enum AbilityUseErrorType
        {
            None,
            TargetImmune
        }

        /// <summary>
        /// Thresholds the source must hold, not pay. CanUse compares DeathEnergy and SpecialEnergy
        /// with the unit's current levels, MinTargets with the filtered target count and GameMode
        /// with the running state. MaxTargets only chooses between a single-target and a
        /// multi-target search in getAbilityTargets. The defaults of zero and empty pass each of
        /// these checks.
        /// </summary>
        public class AbilityRequirements
        {
            public AbilityRequirements()
            {
                SpecialEnergy = 0;
                DeathEnergy = 0;
                UnitType = 0;
                UnitState = 0;
                MinRange = 0;
                MaxRange = 0;
                MinTargets = 0;
                MaxTargets = 0;
                GameMode = "";
                RangeBoundingBox = Rectangle.Empty;
                UseRangeBoundingBox = false;
            }

            #region Attributes
            public int DeathEnergy;
            public int SpecialEnergy;
            public int UnitType;
            public int UnitState;

            public int MinRange;
            public int MaxRange;
            public int MinTargets;
            public int MaxTargets;

            // EnergyToShop, Normal, VengefulDeath
            public String GameMode;

            /// <summary>
            /// Its X and Y are offsets from the source, not world positions; getAbilityTargets
            /// places a copy beside the source on each search.
            /// </summary>
            public Rectangle RangeBoundingBox;
            public bool UseRangeBoundingBox;
            #endregion
        }

        /// <summary>
        /// What one use takes. SubtractCost deducts both energies from a GameUnit source. Cooldown,
        /// in seconds of game time, is copied into mCooldownTime at construction, so later changes
        /// to it do not affect an ability that already exists.
        /// </summary>
        public class AbilityCost
        {
            public AbilityCost()
            {
                SpecialEnergy = 0;
                DeathEnergy = 0;
                Cooldown = 0f;
            }

            #region Attributes
            public int DeathEnergy;
            public int SpecialEnergy;
            public float Cooldown;
            #endregion
        }

        // An id and friendly name for the ability, so that the player may use it
        private string mId;
        private string mName;

        /// <summary>
        /// Kept for raw property lookups made at use time, such as DisallowOnBoss and the combo
        /// keys.
        /// </summary>
        private AbilityConfig mConfig;

        /// <summary>
        /// Runtime properties filled only through SetProperty; it starts empty and is separate from
        /// the config's Properties, so GetProperty does not read config values.
        /// </summary>
        protected Dictionary<string, string> mProperties;

        // all of the effects that this ability has
        protected List<Effect.EffectConfig> mEffects;

        // List of the sprite sheets
        protected Dictionary<string, SpriteSheet> mSpriteSheets;

        // List of the animations
        protected Dictionary<string, Animation> mAnimations; 

        private World mWorld;

        private AbilityRequirements mRequirements;

        private AbilityCost mCost;

        protected AbilityTypes mAbilityType;

        /// <summary>
        /// These start as the config's range requirements and can be replaced by subclasses;
        /// filterTargetsInRange and getAbilityTargets read these fields, not the requirement
        /// fields.
        /// </summary>
        protected float mMinRange;
        protected float mMaxRange;

        // ability cooldown
        private float mCooldownTime;
        private float mCooldownRemainingTime;
        /// <summary>
        /// Game time in seconds of the last DoUseAbility; 0 means never used and turns the cooldown
        /// checks off, while mCooldownRemainingTime changes only in Update.
        /// </summary>
        private float mLastUseTime;

        // Whether the player has learned the ability or not
        private bool mIsLearned;

        // flags to determine whether the ability is charged
        protected bool mCanCharge;
        protected bool mMustCharge;
        /// <summary>
        /// mCharge runs from 0 to 100, mChargeTime is the seconds needed to go from 0 to 100, and
        /// counting begins 0.5 s after mChargeInitiateTime.
        /// </summary>
        protected float mCharge;
        protected float mChargeTime;
        protected bool mIsCharging;
        protected double mLastChargeUpdate;
        protected double mChargeInitiateTime;

        // flags to determine whether the ability auto casts
        protected bool mAutoCast;

        // number of charges until the ability is completely used
        protected int mNumCharges;
        /// <summary>
        /// False means unlimited uses. It stays true when DoUseAbility runs mNumCharges down to 0,
        /// and that is what makes CanUse refuse further uses; after construction only the
        /// NumCharges setter can clear it.
        /// </summary>
        protected bool mHasCharges;

        /// <summary>
        /// Set by Use when mUseOnFrame is above 0: the paid-for use waits here with its source and
        /// targets until Update sees the "Use" animation at or past mUseOnFrame.
        /// </summary>
        protected bool mUseQueued;
        protected int mUseOnFrame;
        protected GameObject mUseQueueSource;
        protected List<GameObject> mUseQueueTargets;

        protected AbilityConfig.BindingDefinition mBinding;

        #region new effects
        protected List<Effect> mPendingEffects;
        #endregion

        #region Properties
        /// <summary>
        /// Registry keyed by ability id. CreateAbility and the enemy subclasses read it, so it must
        /// be filled first; the subclasses index it directly, and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, AbilityConfig> AbilityConfigs;

        public AbilityRequirements Requirements
        {
            get
            {
                return mRequirements;
            }
        }

        public AbilityConfig Config
        {
            get
            {
                return mConfig;
            }
        }

        // Whether the last attempt to use the ability failed
        public AbilityUseErrorType LastAbilityUseError
        {
            get;
            set;
        }

        // Set by check for whether an ability is useable, so methods that want to check if it's useable and also check for special
        // failure cases (like target immunity), can
        public List<GameObject> LastAbilityUseErrorTargets;
        #endregion

        #region Constructors
        public Ability(string id, AbilityConfig config, World world)
        {
            init(id, config, world);
        }

        /// <summary>
        /// Each optional property is parsed only when its key exists, so a missing key gives false
        /// or 0, but a value that is present and does not parse throws. Floats use the invariant
        /// culture, so "0.5" reads the same under every locale.
        /// </summary>
        private void init(string id, AbilityConfig config, World world)
        {
            mId = id;

            mName = config.Name;

            mConfig = config;

            mWorld = world;

            mProperties = new Dictionary<string, string>();

            mRequirements = config.Requirements;
            mCost = config.Cost;

            mMinRange = config.Requirements.MinRange;
            mMaxRange = config.Requirements.MaxRange;

            mAbilityType = config.AbilityType;

            mCooldownTime = config.Cost.Cooldown;
            mCooldownRemainingTime = 0f;

            mCanCharge = (config.Properties.ContainsKey("CanCharge") ? Boolean.Parse(config.Properties["CanCharge"]) : false);
            mCharge = 0;
            mIsCharging = false;
            // Every ability starts learned; SetLearned(false) is the only way to block it through
            // CanUse's learned check.
            mIsLearned = true;
            mMustCharge = (config.Properties.ContainsKey("MustCharge") ? Boolean.Parse(config.Properties["MustCharge"]) : false);
            mChargeTime = (config.Properties.ContainsKey("ChargeTime") ? float.Parse(config.Properties["ChargeTime"], System.Globalization.CultureInfo.InvariantCulture) : 0f);
            mLastChargeUpdate = 0d;
            mChargeInitiateTime = 0d;

            // Example: NumCharges "3" allows three uses; an absent key or "0" leaves the ability
            // unlimited.
            mNumCharges = (config.Properties.ContainsKey("NumCharges") ? Int32.Parse(config.Properties["NumCharges"]) : 0);
            mHasCharges = mNumCharges > 0;
            mAutoCast = (config.Properties.ContainsKey("AutoCast") ? Boolean.Parse(config.Properties["AutoCast"]) : false);

            mEffects = config.AbilityEffects;

            mPendingEffects = new List<Effect>();

            mSpriteSheets = new Dictionary<string, SpriteSheet>();
            mAnimations = new Dictionary<string, Animation>();

            mUseQueued = false;
            // At 0, Use applies the effects immediately; a positive value defers them to Update.
            mUseOnFrame = (config.Properties.ContainsKey("UseOnFrame") ? Int32.Parse(config.Properties["UseOnFrame"]) : 0);

            mBinding = config.Binding;

            LastAbilityUseError = AbilityUseErrorType.None;
            LastAbilityUseErrorTargets = new List<GameObject>();

            // Sheets are stored under each entry's key but scales under its "name" value. The
            // animation loop looks up both dictionaries with the same "spriteSheet" string, so a
            // sheet's key and name must match or construction throws. A repeated key or name makes
            // Add throw.
            Dictionary<string, float> spriteSheetScales = new Dictionary<string, float>();
            foreach (KeyValuePair<string, Dictionary<string, string>> entry in config.Sprites)
            {
                SpriteSheet sheet = LADGame.Game.Content.Load<SpriteSheet>(entry.Value["file"]);
                mSpriteSheets.Add(entry.Key, sheet);
                spriteSheetScales.Add(entry.Value["name"], float.Parse(entry.Value["scale"], System.Globalization.CultureInfo.InvariantCulture));
            }

            foreach (KeyValuePair<string, Dictionary<string, string>> entry in config.Animations)
            {
                Vector2 origin = new Vector2();
                origin.X = float.Parse(entry.Value["originX"], System.Globalization.CultureInfo.InvariantCulture);
                origin.Y = float.Parse(entry.Value["originY"], System.Globalization.CultureInfo.InvariantCulture);

                // Each animation draws with the game's shared SpriteBatch and its sheet's scale;
                // every field read here must be present in the entry or the lookup throws.
                Animation anim = new Animation(entry.Key, mSpriteSheets[entry.Value["spriteSheet"]], LADGame.Game.SpriteBatch,
                        Int32.Parse(entry.Value["startFrame"]), Int32.Parse(entry.Value["endFrame"]),
                        float.Parse(entry.Value["fps"], System.Globalization.CultureInfo.InvariantCulture), spriteSheetScales[entry.Value["spriteSheet"]],
                        Boolean.Parse(entry.Value["repeat"]), Boolean.Parse(entry.Value["holdLastFrame"]), origin);
                mAnimations.Add(entry.Key, anim);
            }
        }
        #endregion

        public AbilityConfig.BindingDefinition Binding
        {
            get
            {
                return mBinding;
            }
        }

        public List<Effect.EffectConfig> Effects
        {
            get
            {
                return mEffects;
            }
        }

        /// <summary>
        /// Returns a control map entry that ties the configured id, button and key to this
        /// ability's id, or null when the ability has no binding.
        /// </summary>
        public ControlMap.ControlMapEntry InitBinding(Player player)
        {
            if (mBinding == null)
                return null;

            ControlMap.ControlMapEntry entry = new ControlMap.ControlMapEntry(mBinding.Id, mBinding.Button, mBinding.Key, mId);
            return entry;
        }

        public float MaxRange
        {
            get
            {
                return mMaxRange;
            }
        }

        public float MinRange
        {
            get
            {
                return mMinRange;
            }
        }

        public AbilityTypes AbilityType
        {
            get
            {
                return mAbilityType;
            }
        }

        public AbilityCost Cost
        {
            get
            {
                return mCost;
            }
        }

        public string Id
        {
            get
            {
                return mId;
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public bool AutoCast
        {
            get
            {
                return mAutoCast;
            }
            set
            {
                mAutoCast = value;
            }
        }

        public bool HasCharges
        {
            get
            {
                return mHasCharges;
            }
        }

        public int NumCharges
        {
            get
            {
                return mNumCharges;
            }
            // Setting 0 clears HasCharges and makes the ability unlimited again.
            set
            {
                mNumCharges = value;
                mHasCharges = mNumCharges > 0;
            }
        }

        public bool CanCharge
        {
            get
            {
                return mCanCharge;
            }
        }

        public bool MustCharge
        {
            get
            {
                return mMustCharge;
            }
        }

        public bool IsLearned()
        {
            return mIsLearned;
        }

        public void SetLearned(bool learned)
        {
            mIsLearned = learned;
        }

        public void AddEffect(Effect.EffectConfig effectConfig)
        {
            mEffects.Add(effectConfig);
        }

        /// <summary>
        /// Removes only the first effect whose Id matches, and an unknown id changes nothing. The
        /// search breaks out before Remove because the list cannot change while foreach enumerates
        /// it.
        /// </summary>
        public void RemoveEffect(string effectId)
        {
            Effect.EffectConfig remEffect = null;
            foreach (Effect.EffectConfig effect in mEffects)
            {
                if (effect.Id.Equals(effectId))
                {
                    remEffect = effect;
                    break;
                }
            }
            if (remEffect != null)
            {
                mEffects.Remove(remEffect);
            }
        }

        /// <summary>
        /// Returns the first effect config whose Id matches, or null.
        /// </summary>
        public Effect.EffectConfig GetEffect(String effectId)
        {
            foreach (Effect.EffectConfig effectConfig in mEffects)
            {
                if (effectConfig.Id.Equals(effectId))
                {
                    return effectConfig;
                }
            }

            return null;
        }

        public string GetProperty(String name)
        {
            if (mProperties.ContainsKey(name))
            {
                return mProperties[name];
            }
            else
                return null;
        }

        public void SetProperty(String name, String value)
        {
            mProperties[name] = value;
        }

        /// <summary>
        /// Returns null for unknown ids; Update relies on this to fall back to the player's own
        /// charge animation.
        /// </summary>
        public Animation GetAnimation(string animationId)
        {
            if (mAnimations.ContainsKey(animationId))
            {
                return mAnimations[animationId];
            }
            else
                return null;
        }

        #region ability creation methods
        /// <summary>
        /// Returns null instead of throwing when the id has no config; each call builds a new
        /// Ability with its own Animation objects.
        /// </summary>
        public static Ability CreateAbility(string abilityId, World world)
        {
            if (AbilityConfigs.ContainsKey(abilityId))
            {
                return new Ability(abilityId, AbilityConfigs[abilityId], world);
            }
            else
            {
                return null;
            }
        }
        #endregion


        /// <summary>
        /// Marks the ability as charge-limited even when numCharges is 0. Example: AddCharges(0) on
        /// an unlimited ability leaves 0 charges with HasCharges true, so CanUse then refuses it.
        /// </summary>
        public void AddCharges(int numCharges)
        {
           mNumCharges += numCharges;
           mHasCharges = true;
        }
        
        #region abilityTargeting
        
        /// <summary>
        /// Checks as if the cost will be paid.
        /// </summary>
        public bool CanUse(GameTime gameTime, GameObject source, List<GameObject> targets)
        {
            return CanUse(gameTime, source, targets, true);
        }
        
        /// <summary>
        /// Returns false at the first failed check in the order below. When targets is empty, the
        /// list it finds replaces the parameter only inside this method, so the caller's empty list
        /// stays empty. LastAbilityUseErrorTargets keeps the immune targets even when the call then
        /// fails on MinTargets.
        /// </summary>
        public bool CanUse(GameTime gameTime, GameObject source, List<GameObject> targets, bool subtractCost)
        {
            GameRunningState curState = (GameRunningState)(LADGame.Game.CurGameState);
            Player player = mWorld.GetPlayer();

            LastAbilityUseError = AbilityUseErrorType.None;
            LastAbilityUseErrorTargets.Clear();

            // disable ability use while one is queued
            if (mUseQueued)
                return false;

            // if the ability has not been learned then we cannot use it
            if (!mIsLearned)
            {
                return false;
            }

            // check to see if the user is busy or not
            if (source is GameUnit)
            {
                GameUnit unit = (GameUnit)source;
                // A unit that was just hit, is already using an ability, is dying or is examining
                // cannot start another use.
                if (unit.mReceivedDamage)
                {
                    return false;
                }
                else if (unit.State.State == (int)GameUnit.UnitStates.ABILITY_USE)
                {
                    return false;
                }
                else if (unit.State.State == (int)GameUnit.UnitStates.DYING)
                {
                    return false;
                }
                else if (unit.State.State == (int)GameUnit.UnitStates.EXAMINING)
                {
                    return false;
                }
            }

            // check the death energy requirement
            if (source is GameUnit && ((GameUnit)source).GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy) < mRequirements.DeathEnergy)
            {
                return false;
            }
            if (source is GameUnit)
            {
                if (subtractCost && ((GameUnit)source).GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy) < mCost.DeathEnergy)
                {
                    return false;
                }
            }
           
            // check the special energy requirement
            if (source is GameUnit && ((GameUnit)source).GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy) < mRequirements.SpecialEnergy)
            {
                return false;
            }
            if (source is GameUnit)
            {
                if (subtractCost && ((GameUnit)source).GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy) < mCost.SpecialEnergy)
                {
                    return false;
                }
            }
           
            // check the "DisallowOnBoss" property
            if (mConfig.Properties.ContainsKey("DisallowOnBoss") && Boolean.Parse(mConfig.Properties["DisallowOnBoss"]))
            {
                if (mWorld.GetCurBoss() != null)
                {
                    curState.AddStatusMessage("You cannot use this ability/powerup while fighting a boss.", gameTime, Color.Red);
                    return false;
                }
            }

            // check to make sure that the ability has charges and that it is not overused
            
            if (mHasCharges && mNumCharges == 0)
            {
                return false;
            }

            // check the game mode requirement
            GameState baseCurGameState = LADGame.Game.CurGameState;
            if(baseCurGameState is GameRunningState)
            {
                // Only "VengefulDeath" and "Normal" restrict use; any other GameMode string,
                // including the empty default, allows every mode.
                if (mRequirements.GameMode.Equals("VengefulDeath") && ((GameRunningState)baseCurGameState).GameMode != GameRunningState.GAME_MODE_VENGEFULDEATH)
                {
                    return false;
                }
                else if (mRequirements.GameMode.Equals("Normal") && ((GameRunningState)baseCurGameState).GameMode != GameRunningState.GAME_MODE_NORMAL)
                {
                    return false;
                }
            }

            // check the cooldown
            if (mLastUseTime != 0f)
            {
                // Example: Cooldown 2 and last use at 10.0 s. At 11.5 s the elapsed 1.5 is under
                // 2, so the use fails; from 12.0 s it passes.
                if ((gameTime.TotalGameTime.TotalSeconds - mLastUseTime) < mCooldownTime)
                {
                    return false;
                }
            }

            // if no targets were given, find them based off the ability
            if (targets.Count == 0)
            {
                targets = getAbilityTargets(source);
            }

            // now filter out all targets not in range (IF we're not using a range bound box)
            if (!mRequirements.UseRangeBoundingBox)
            {
                // The list that was passed in keeps only the targets in range, as it loses the
                // immune ones below, so Use applies its effects to the remaining targets alone.
                List<GameObject> inRangeTargets = filterTargetsInRange(targets, source.Position);
                targets.RemoveAll(target => !inRangeTargets.Contains(target));
            }

            // remove any targets that can't be attack by it (immunity)
            List<GameObject> removeTargets = new List<GameObject>();
            foreach (GameObject target in targets)
            {
                // The target unit decides immunity through CanBeAttacked; this check does not
                // remove a target when the source or the target is not a GameUnit.
                if (source is GameUnit && target is GameUnit)
                {
                    GameUnit targetUnit = (GameUnit)target;
                    if (!targetUnit.CanBeAttacked((GameUnit)source, this))
                    {
                        removeTargets.Add(target);

                        // record the immune target(s)
                        LastAbilityUseError = AbilityUseErrorType.TargetImmune;
                        LastAbilityUseErrorTargets.Add(target);
                    }
                }
            }

            // remove any entities that are immune from using this ability
            foreach (GameObject remTarget in removeTargets)
            {
                targets.Remove(remTarget);
            }

            // make sure there are enough targets remaining to use the ability on
            if (targets.Count < mRequirements.MinTargets)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the value Update last computed, so it is current only if Update runs every frame;
        /// CanUse instead checks the cooldown from game time directly.
        /// </summary>
        public bool IsOnCooldown
        {
            get
            {
                return (mCooldownRemainingTime != 0f);
            }
        }

        public float CooldownRemainingTime
        {
            get
            {
                return mCooldownRemainingTime;
            }
        }

        public bool HasCooldown
        {
            get
            {
                return (mCooldownTime > 0f); 
            }
        }
        #endregion


        
        #region target lists
        /// <summary>
        /// Keeps targets whose distance from sourcePos lies between MinRange and MaxRange, both
        /// ends included, and returns a new list without changing targets. Example: with range 0 to
        /// 80, a target 80 units away is kept and one 80.5 units away is not.
        /// </summary>
        private List<GameObject> filterTargetsInRange(List<GameObject> targets, Vector2 sourcePos)
        {
            List<GameObject> inRangeTargets = new List<GameObject>();

            // filter the list of targets to see if they are in range
            foreach (GameObject target in targets)
            {
                float dist = Vector2.Distance(sourcePos, target.Position);
                if (dist >= MinRange && dist <= MaxRange)
                {
                    inRangeTargets.Add(target);
                }
            }

            return inRangeTargets;
        }

        private List<GameObject> filterTargetsInRangeBBox(List<GameObject> targets, Rectangle sourceBBox)
        {
            List<GameObject> bBoxTargets = new List<GameObject>();
            foreach (GameObject target in targets)
            {
                if(sourceBBox.Intersects(target.GetBoundingBox()))
                {
                    bBoxTargets.Add(target);
                }
            }

            return bBoxTargets;
        }
        
        /// <summary>
        /// Only MeleeAttack and AoEAttack search the world; every other type returns an empty list,
        /// so for those types the automatic search finds nothing.
        /// </summary>
        public List<GameObject> getAbilityTargets(GameObject source)
        {
            List<GameObject> abilityTargets = new List<GameObject>();

            List<GameUnit> allTargets = new List<GameUnit>();

            if (mAbilityType == AbilityTypes.MeleeAttack)
            {
                GameUnit target = null;
                // use the range bounding box if the ability requires it
                if (mRequirements.UseRangeBoundingBox)
                {
                    // This is a copy, because Rectangle is a struct. Its X and Y act as offsets
                    // from the source, and its width and height are kept.
                    Rectangle bBox = mRequirements.RangeBoundingBox;
                    int xMod = 0;
                    int yMod = 0;
  
                    //adjust for direction
                    if (source.Direction.X < 0) { xMod = -1; } else { xMod = 1; }
                    if (source.Direction.Y < 0) { yMod = -1; } else { yMod = 1; }

                    // Adjust for position
                    bBox.X = (int)(source.Position.X - (bBox.Width / 2) + (xMod * bBox.X));
                    bBox.Y = (int)(source.Position.Y - (bBox.Height) + yMod * (bBox.Y));

                    // MaxTargets above 1 takes every enemy the box hits; otherwise only the
                    // closest enemy is taken.
                    if (mRequirements.MaxTargets > 1)
                    {
                        allTargets = mWorld.FindCollidingEnemies(bBox);
                    }
                    else
                    {
                        target = mWorld.FindClosestCollidingEnemy(bBox);
                    }
                }
                else
                {
                    // Without a box, MaxRange becomes a radius around the source, and MinRange is
                    // left to CanUse's filter.
                    if (mRequirements.MaxTargets > 1)
                    {
                        allTargets = mWorld.FindUnitsWithinRange(source.Position, mMaxRange);
                    }
                    else
                    {
                        target = mWorld.FindNearestUnit(source.Position, mMaxRange);
                    }
                }
                
                // A single-target search that found nothing adds no entry, so the result can be
                // empty.
                if (target != null)
                {
                    allTargets.Add(target);
                }
            }
            else if (mAbilityType == AbilityTypes.AoEAttack)
            {
                allTargets = mWorld.FindUnitsWithinRange(source.Position, mMaxRange);
            }

            // convert it to a list of units
            foreach (GameUnit unit in allTargets)
            {
                abilityTargets.Add(unit);
            }
            return abilityTargets;
        }
        #endregion
        
        #region Abilities and Charging
        /// <summary>
        /// Call once per frame. Charging reads the world's player for its state and animations, not
        /// the unit that uses the ability.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            Player player = mWorld.GetPlayer();
            bool chargeUpdated = false;

            if (mIsCharging)
            {
                // While the player is using an ability or examining, charging pauses: mCharge
                // keeps its value and the rest of this block does not run.
                if ((player.State.State == (int)GameUnit.UnitStates.ABILITY_USE || player.State.State == (int)GameUnit.UnitStates.EXAMINING))
                {
                    // do nothing...
                }
                // check to see if the required wait time has passed
                else if ((gameTime.TotalGameTime.TotalSeconds - mChargeInitiateTime) >= 0.5)
                {
                    Animation chargeAnim = this.GetAnimation("AbilityCharge");
                    if (chargeAnim == null)
                    {
                        chargeAnim = player.GetAnimation("AbilityCharge");
                    }
                    player.changeAnimationSequence(chargeAnim);


                    // Each frame adds the elapsed seconds times 100 / ChargeTime. Example:
                    // ChargeTime 2 at 60 frames per second adds about 0.83 per frame, reaching 100
                    // after 2 s of counting, which is 2.5 s after StartCharging.
                    if (mCharge < 100f)
                    {
                        double amount = ((gameTime.ElapsedGameTime.TotalSeconds) * (100f / mChargeTime));
                        mCharge += (float)amount;
                    }
                    mLastChargeUpdate = gameTime.TotalGameTime.TotalSeconds;

                    // The charge is set to exactly 100 so that IsFullyCharged, which tests for
                    // equality, sees it; charging then stops by itself.
                    if (mCharge >= 100f)
                    {
                        mCharge = 100f;
                        mIsCharging = false;
                        Animation chargeCompleteAnim = this.GetAnimation("AbilityChargeComplete");
                        if (chargeCompleteAnim != null)
                        {
                            player.changeAnimationSequence(chargeCompleteAnim);
                        }
                    }
                    chargeUpdated = true;
                }
            }
            
            // a queued use waits while the charge is being updated
            if (!chargeUpdated && mUseQueued && (GetAnimation("Use").CurFrame >= mUseOnFrame))
            {
                // The cost was already paid when Use queued this use; clearing mUseQueued lets
                // CanUse accept new uses again.
                DoUseAbility(gameTime, mUseQueueSource, mUseQueueTargets, mWorld);
                mUseQueued = false;
                mUseQueueSource = null;
                mUseQueueTargets = null;
            }

            if (mLastUseTime != 0f)
            {
                // Example: Cooldown 2, last use at 10.0 s, now 11.5 s gives 0.5 remaining. Once
                // the elapsed time reaches the cooldown, or before the first use, the remaining
                // time falls to 0.
                if ((gameTime.TotalGameTime.TotalSeconds - mLastUseTime) < mCooldownTime)
                {
                    mCooldownRemainingTime = mCooldownTime - (float)(gameTime.TotalGameTime.TotalSeconds - mLastUseTime);
                    return;
                }
            }
            
            mCooldownRemainingTime = 0f;
        }
        
        /// <summary>
        /// Refuses abilities that cannot charge and ones already at 100; otherwise restarts from 0
        /// at chargeInitTime, which Update compares with total game seconds.
        /// </summary>
        public bool StartCharging(double chargeInitTime)
        {
            if (!mCanCharge)
            {
                return false;
            }
            else if (this.IsFullyCharged())
            {
                return false;
            }
            else
            {
                mChargeInitiateTime = chargeInitTime;
                mIsCharging = true;
                mCharge = 0f;
                return true;
            }
        }

        public bool IsCharging()
        {
            return mIsCharging;
        }

        public void StopCharging()
        {
            mIsCharging = false;
        }

        /// <summary>
        /// Stops charging and clears both the amount and the start time.
        /// </summary>
        public void ResetCharge()
        {
            this.StopCharging();
            mCharge = 0f;
            mChargeInitiateTime = 0f;
        }

        /// <summary>
        /// Exact equality holds because Update and SetChargeAmount set the charge to exactly 100 at
        /// the top.
        /// </summary>
        public bool IsFullyCharged()
        {
            return mCharge == 100f;
        }

        public float GetChargeAmount()
        {
            return mCharge;
        }

        /// <summary>
        /// Example: 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public void SetChargeAmount(float charge)
        {
            mCharge = MathHelper.Clamp(charge, 0f, 100f);
        }

        public Effect.EffectConfig GetEffectConfig(string effectId)
        {
            foreach (Effect.EffectConfig effectConfig in mEffects)
            {
                if (effectConfig.Id.Equals(effectId))
                {
                    return effectConfig;
                }
            }

            return null;
        }

        /// <summary>
        /// Pays the cost when the use goes ahead.
        /// </summary>
        public Boolean Use(GameTime gameTime, GameObject source, List<GameObject> targets, World world)
        {
            return Use(gameTime, source, targets, world, true);
        }

        /// <summary>
        /// Returns true when CanUse passes, whether the effects ran now or were queued. When
        /// subtractCost is false, nothing is deducted and CanUse skips the cost checks.
        /// </summary>
        public Boolean Use(GameTime gameTime, GameObject source, List<GameObject> targets, World world, bool subtractCost)
        {
            // if no targets were given, find them based off the ability
            if (targets.Count == 0)
            {
                targets = getAbilityTargets(source);
            }

            if (CanUse(gameTime, source, targets, subtractCost))
            {
                if (subtractCost)
                {
                    SubtractCost(source);
                }

                // For a queued use the cost is taken now, but the effects, the recorded use time
                // and so the cooldown begin only when Update fires it.
                if (mUseOnFrame > 0)
                {
                    this.mUseQueued = true;
                    this.mUseQueueSource = source;
                    this.mUseQueueTargets = targets;
                }
                else
                {
                    DoUseAbility(gameTime, source, targets, world);
                }

                // Add Immune text
                if (LastAbilityUseError == AbilityUseErrorType.TargetImmune)
                {
                    foreach (GameObject immuneTarget in LastAbilityUseErrorTargets)
                    {
                        Vector2 targetPos = immuneTarget.Position;
                        targetPos.Y = immuneTarget.GetBoundingBox().Y;
                        new StaticSpriteTextEffect(LADGame.Game, mWorld, "Immune", targetPos, new Vector2(0, -2f), 0.8f, 1f);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only GameUnit sources pay; the amounts are passed to AdjustPowerLevel as negatives.
        /// </summary>
        public void SubtractCost(GameObject source)
        {
            if (source is GameUnit)
            {
                ((GameUnit)source).AdjustPowerLevel(GameUnit.GameUnitPower.DeathEnergy, -1 * mCost.DeathEnergy);
                ((GameUnit)source).AdjustPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, -1 * mCost.SpecialEnergy);
            }
        }

        public Boolean Use(GameTime gameTime, GameObject source, GameObject target, World world)
        {
            return Use(gameTime, source, target, world, true);
        }

        /// <summary>
        /// A null target becomes an empty list, which makes Use search for targets itself.
        /// </summary>
        public Boolean Use(GameTime gameTime, GameObject source, GameObject target, World world, bool subtractCost)
        {
            List<GameObject> targets = new List<GameObject>();
            if (target != null)
            {
                targets.Add(target);
            }
            return Use(gameTime, source, targets, world, subtractCost);
        }

        /// <summary>
        /// Awards combo points when a Player source uses an ability whose IsCombo is "true". It
        /// then rolls each effect against its TriggerChance. Finally it resets the charge, records
        /// the use time that starts the cooldown and spends one charge. It is virtual, so a
        /// subclass may override what a use does.
        /// </summary>
        protected virtual bool DoUseAbility(GameTime gameTime, GameObject source, List<GameObject> targets, World world)
        {
            // add the combo points to the player meter
            if (source is Player && mConfig.Properties.ContainsKey("IsCombo") && mConfig.Properties["IsCombo"].Equals("true"))
            {
                Player player = (Player)source;
                if (mConfig.Properties.ContainsKey("ComboPoints"))
                {
                    int numPoints = Int32.Parse(mConfig.Properties["ComboPoints"]);
                    player.AddComboPoints(numPoints, gameTime);
                }
                // The first target becomes the combo target only for a chain starter, and only
                // when that target is a GameUnit.
                if (mConfig.Properties.ContainsKey("ComboChainStarter") && mConfig.Properties["ComboChainStarter"].Equals("true"))
                {
                    if (targets.Count > 0 && targets[0] is GameUnit)
                    {
                        player.SetComboTarget((GameUnit)targets[0], gameTime);
                    }
                }

                Vector2 offsetPosDelta = player.GetOverheadEffectPos();
            }

            // trigger each effect that the ability has
            mPendingEffects.Clear();
            foreach (Effect.EffectConfig effectConfig in mEffects)
            {
                // Each effect rolls separately. Example: TriggerChance 0.25 triggers when the draw
                // is 0.25 or less, about a quarter of uses; 1 or more always triggers, because
                // NextDouble stays below 1.
                double chance = LADGame.Game.RandomNumber.NextDouble();
                if (chance <= effectConfig.TriggerChance)
                {
                        Effect effect = Effect.CreateEffect(effectConfig, mWorld);
                        effect.SetSource(source);
                        effect.SetTargets(targets);
                        
                        if ((source is Player) && (mCharge > 0f))
                        {
                            // Only a player with a charge above 0 passes the real charge, written
                            // as the effects parse it whatever the locale. Every other use gets a
                            // random value from 0 to 99.
                            effect.SetProperty("AbilityCharge", mCharge.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            effect.SetProperty("AbilityCharge", "" + (int)(LADGame.Game.RandomNumber.NextDouble() * 100));
                        }
                        effect.ApplyEffect();
                }

            }

            // Every use spends the charge, whether the ability was charged or not.
            mCharge = 0;

            mLastUseTime = (float)gameTime.TotalGameTime.TotalSeconds;
            // Unlimited abilities do not count down; limited ones stop at 0, which CanUse then
            // refuses.
            if (mHasCharges && mNumCharges > 0)
            {
                mNumCharges -= 1;
            }

            return true;
        }
        #endregion
    }
}
