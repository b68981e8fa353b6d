/*
 * Provides the shared base for effects that an ability applies to one or more game objects.
 * CreateEffect picks the concrete class from the config id. The base constructor only resets
 * fields; a concrete constructor such as GlancingArmorEffect's then reads its own settings through
 * SetFromConfig. ApplyEffect reads mTargets, so the targets must be set before it runs. Each
 * frame, Update records the apply time on its first live run and derives the expiry from
 * mDuration, while Kill (reached through RemoveEffect in subclasses) ends the effect for IsAlive.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    public abstract class Effect
    {
        /// <summary>
        /// mState only ever holds these two values; Kill moves it to dead, and nothing in the base
        /// sets it back to alive.
        /// </summary>
        public static readonly int EFFECT_STATE_DEAD = 0;
        public static readonly int EFFECT_STATE_ALIVE = 1;

        protected GameObject mSource;           // The source of the effect (i.e. the player)
        protected Ability mSourceAbility;       // The ability that produced the effect
        protected List<GameObject> mTargets;    // The target of the attack (i.e. a boss, or npc)
        protected string mId;                   // The id should match what's given in the xml and in the concrete effect class
        protected int mState;                   // Determine if the effect is dead or not

        protected World mWorld;
        /// <summary>
        /// Game time in seconds of the latest update. The base Update never writes it, so
        /// GetTimeRemaining relies on a subclass setting it, as GlancingArmorEffect does.
        /// </summary>
        protected double mLastUpdate;
        protected float mUpdateFreq;
        protected float mDuration;              // Determines how long the attack should be in effect on the game object

        /// <summary>
        /// Zero doubles as the "not yet applied" marker that Update checks before stamping the real
        /// apply time.
        /// </summary>
        protected double mEffectApplyTime;      // The time that the effect was applied on the target
        protected double mEffectExpireTime;     // The time that the effect should expire

        /// <summary>
        /// Both constructors set the same defaults and differ only in Id, which the parameterless
        /// one leaves empty.
        /// </summary>
        public class EffectConfig
        {
            public enum EffectApplyType { Instant, Passive, InstantDuration, Duration };
            public string Id;
            public float TriggerChance;                             // Determines how likely the attack will trigger this effect
            public EffectApplyType ApplyType;                       // Determines if the effect should continue to update or die after one pass
            public bool Delayed;                                    // False means that the effect should be applied immediately and when the source ability is activated

            /// <summary>
            /// String settings keyed by name; each effect parses only the keys it knows, such as
            /// Chargeable, ChargeTargets or Duration.
            /// </summary>
            public Dictionary<string, string> Properties;
            
            public EffectConfig()
            {
                Id = "";
                TriggerChance = 1.0f;
                ApplyType = EffectApplyType.Instant;
                Delayed = false;

                Properties = new Dictionary<string, string>();
            }

            public EffectConfig(string _id)
            {
                Id = _id;
                TriggerChance = 1.0f;
                ApplyType = EffectApplyType.Instant;
                Delayed = false;

                Properties = new Dictionary<string, string>();
            }
        }
        protected EffectConfig.EffectApplyType mApplyType;
        protected bool mDelayed;
        public EffectConfig.EffectApplyType ApplyType
        {
            get { return mApplyType; }
        }
        public bool Delayed
        {
            get { return mDelayed; }
        }
        public string Id
        {
            get { return mId; }
        }
        
        protected bool mChargeable;             // Determines if the effect parameters can be changed by the ability charge
        protected List<string> mChargeTargets;  // Determines what effect parameters can be changed. (i.e. MinRange)

        protected Dictionary<string, string> mProperties;
        protected EffectConfig mEffectConfig;

        public Effect(EffectConfig config, World world)
        {
            // Only resets state here; concrete settings are read later by the subclass through
            // SetFromConfig.
            init(config, world);
        }

        private void init(EffectConfig effectConfig, World world)
        {
            mId = effectConfig.Id;
            mWorld = world;
            mSource = null;
            mSourceAbility = null;
            mTargets = new List<GameObject>();

            mState = EFFECT_STATE_ALIVE;
            mLastUpdate = 0.0f;
            mUpdateFreq = 0.0f;
            mDuration = 0.0f;
            mEffectApplyTime = 0;
            mEffectExpireTime = 0;

            mEffectConfig = effectConfig;
            // The apply type is copied once, so changing config.ApplyType afterwards does not
            // affect this effect.
            mApplyType = effectConfig.ApplyType;

            mProperties = new Dictionary<string, string>();

            mChargeTargets = new List<string>();
            mChargeable = false;
        }

        public virtual void SetFromConfig(EffectConfig config)
        {
            if (config.Properties.ContainsKey("Chargeable"))
                mChargeable = bool.Parse(config.Properties["Chargeable"]);

            if (config.Properties.ContainsKey("ChargeTargets"))
            {
                // The split does not trim, so "MinRange, MaxRange" yields "MinRange" and "
                // MaxRange"; each call appends, so repeated calls accumulate duplicates.
                String[] targets = config.Properties["ChargeTargets"].Split(',');
                foreach (String target in targets)
                {
                    mChargeTargets.Add(target);
                }
            }
        }

        public virtual void SetProperties(Dictionary<string, string> properties)
        {
            // Stores the caller's dictionary reference itself, so later changes to that dictionary
            // show up in GetProperty.
            mProperties = properties;
        }

        public virtual void SetProperty(string name, string value)
        {
            // Dictionary.Add throws ArgumentException if the name is already present, so each name
            // can be set only once. Rerunning SetProperties lets a subclass reparse the whole set.
            mProperties.Add(name, value);
            SetProperties(mProperties);
        }

        public string GetProperty(string name)
        {
            if(mProperties.ContainsKey(name))
                return mProperties[name];
            // A missing name gives an empty string rather than null.
            return "";
        }

        public void SetSource(GameObject source)
        {
            mSource = source;
        }

        public void SetSourceAbility(Ability a)
        {
            mSourceAbility = a;
        }

        public Ability GetSourceAbility()
        {
            return mSourceAbility;
        }
        
        public void SetTargets(List<GameObject> targets)
        {
            mTargets = targets;
        }

        public void AddTarget(GameObject target)
        {
            mTargets.Add(target);
        }

        public double GetTimeRemaining()
        {
            // Only duration-based types report time left. For example, expiry 12.5 and last update
            // 10.0 give 2.5, and past expiry the result is clamped to 0.
            if (mApplyType == EffectConfig.EffectApplyType.Duration ||
                mApplyType == EffectConfig.EffectApplyType.InstantDuration)
                return Math.Max(0, mEffectExpireTime - mLastUpdate);
            return 0;
        }

        public void Kill()
        {
            mState = EFFECT_STATE_DEAD;
        }

        public bool IsAlive()
        {
            return mState == EFFECT_STATE_ALIVE;
        }

        public virtual void ApplyEffect()
        {
            // The base only acts for InstantDuration, attaching this effect to every target that
            // is not dead; other apply types do nothing here.
            if (mApplyType == EffectConfig.EffectApplyType.InstantDuration)
            {
                foreach (var target in mTargets)
                {
                    if (!target.IsDead)
                    {
                        target.AddEffect(this);
                    }
                }
            }    
        }

        public virtual void RemoveEffect()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!IsAlive())
                return;

            // For example, a first live update at 10.0 s with mDuration 2.5 sets the expiry to
            // 12.5. A duration of zero leaves the expiry at 0.
            if (mEffectApplyTime == 0)
            {
                mEffectApplyTime = gameTime.TotalGameTime.TotalSeconds;
                if (mDuration > 0)
                    mEffectExpireTime = mEffectApplyTime + mDuration;
            }
        }

        public static Effect CreateEffect(EffectConfig config, World world)
        {
            // Equals is an ordinal, case-sensitive comparison, and a null Id would throw here. The
            // id "AoeKillEffect" builds AoEKillEffect, and any id not listed returns null, so
            // callers must check for null.
            string effectId = config.Id;
            if(effectId.Equals("MeleeAttackEffect"))
            {
                return new MeleeAttackEffect(config, world);
            }
            else if(effectId.Equals("RangedAttackEffect"))
            {
                return new RangedAttackEffect(config, world);
            }
            else if(effectId.Equals("StunEffect"))
            {
                return new StunEffect(config, world);
            }
            else if (effectId.Equals("KnockbackEffect"))
            {
                return new KnockbackEffect(config, world);
            }
            else if(effectId.Equals("HealEffect"))
            {
                return new HealEffect(config, world);
            }
            else if(effectId.Equals("MoveSpeedModifierEffect"))
            {
                return new MoveSpeedModifierEffect(config, world);
            }
            else if (effectId.Equals("InvincibilityEffect"))
            {
                return new InvincibilityEffect(config, world);
            }
            else if (effectId.Equals("InvisibilityEffect"))
            {
                return new InvisibilityEffect(config, world);
            }
            else if (effectId.Equals("AoeKillEffect"))
            {
                return new AoEKillEffect(config, world);
            }
            else if (effectId.Equals("ModifyArmorEffect"))
            {
                return new ModifyArmorEffect(config, world);
            }
            else if (effectId.Equals("EnergyDrainEffect"))
            {
                return new EnergyDrainEffect(config, world);
            }
            else if (effectId.Equals("MuggingEffect"))
            {
                return new MuggingEffect(config, world);
            }
            else if (effectId.Equals("GlancingArmorEffect"))
            {
                return new GlancingArmorEffect(config, world);
            }
            else if (effectId.Equals("GroundDrillProjectileEffect"))
            {
                return new GroundDrillProjectileEffect(config, world);
            }
            else if (effectId.Equals("DeathEnergyGainEffect"))
            {
                return new DeathEnergyGainEffect(config, world);
            }
            else if (effectId.Equals("SpecialEnergyGainEffect"))
            {
                return new SpecialEnergyGainEffect(config, world);
            }
            else if (effectId.Equals("PowerGainEffect"))
            {
                return new PowerGainEffect(config, world);
            }
            else if (effectId.Equals("SpawnLavaPuddleEffect"))
            {
                return new SpawnLavaPuddleEffect(config, world);
            }
            else if (effectId.Equals("DOTEffect"))
            {
                return new DOTEffect(config, world);
            }

            return null;
        }

        public static Effect CreateEffect(string effectId, World world)
        {
            // Builds a config with the default values: Instant, trigger chance 1.0, not delayed,
            // no properties.
            return Effect.CreateEffect(new EffectConfig(effectId), world);
        }
    }
}
