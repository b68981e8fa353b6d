using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Grant death energy at an increased rate for the duration of this buff. Used for kill streaks.
    /// </summary>
    class DeathEnergyGainEffect : Effect, IPowerGainModifierEffect
    {
        /// <summary>
        /// With the maximum below, this bounds the gain modifier: charge 0 gives 1.1, charge 100
        /// gives 1.3, and charge 50 gives 1.2.
        /// </summary>
        public static float MIN_DEATH_ENERGY_MODIFIER_AMOUNT = 1.1f;
        public static float MAX_DEATH_ENERGY_MODIFIER_AMOUNT = 1.3f;
        
        /// <summary>
        /// Private member variables
        /// </summary>
        private float mDeathEnergyGainModifier;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeathEnergyGainEffect(EffectConfig config, World world)
            : base(config, world)
        {
            // Ten seconds unless the config gives a "Duration"; a value of 0 or less means Update
            // never removes the effect.
            mDuration = 10.0f;
            mDeathEnergyGainModifier = 0.0f;     
            // Set from config
            SetFromConfig(config);
        }

        /// <summary>
        /// Set from the config.
        /// </summary>
        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
            SetProperties(config.Properties);
        }

        /// <summary>
        /// From config.
        /// </summary>
        public override void SetProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("Duration"))
            {
                // Parsed with the invariant culture, so "12.5" reads the same on every system
                // locale.
                mDuration = float.Parse(properties["Duration"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Apply the effect.
        /// </summary>
        public override void ApplyEffect()
        {
            // Only the first target is used, and the cast throws if that target is not a GameUnit.
            GameUnit unit = (GameUnit)mTargets[0];
            // Charge is read as a percentage with the invariant culture; without the key it is 0,
            // which gives the minimum modifier.
            float abilityCharge = mProperties.ContainsKey("AbilityCharge") ? float.Parse(mProperties["AbilityCharge"], CultureInfo.InvariantCulture) : 0.0f;
         
            // Compute from the charge amount.
            mDeathEnergyGainModifier = MIN_DEATH_ENERGY_MODIFIER_AMOUNT + ((abilityCharge / 100.0f) * (MAX_DEATH_ENERGY_MODIFIER_AMOUNT - MIN_DEATH_ENERGY_MODIFIER_AMOUNT));

            if (unit != null && !unit.IsDead)
            {
                Vector2 position = unit.Position;
                float baseY = unit.GetBoundingBox().Y;
            }
            
            // Set the effect to active
            base.ApplyEffect();
        }

        /// <summary>
        /// Remove the buff when its done.
        /// </summary>
        public override void RemoveEffect()
        {
            GameUnit unit = (GameUnit)mTargets[0];

            if (!unit.IsDead)
            {
                Vector2 position = unit.Position;
                float baseY = unit.GetBoundingBox().Y;
            }
            
            // We're done.
            Kill();
        }

        /// <summary>
        /// Update the buff, with a game object as the target.
        /// </summary>        
        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
            {
                return;
            }            

            // Continue to update
            base.Update(gameTime);

            // Get the last update we did
            mLastUpdate = gameTime.TotalGameTime.TotalSeconds;

            // If we went past the duration, kill it
            if (mDuration > 0.0f && (mLastUpdate - mEffectApplyTime >= mDuration))
            {
                // RemoveEffect ends with Kill, which stops later updates at the dead-state check
                // above.
                RemoveEffect();
            }
        }

        /// <summary>
        /// Adjust the power gain upwards!
        /// </summary>
        public int ModifyPowerGain(GameUnit.GameUnitPower powerType, int amount)
        {
            if (powerType == GameUnit.GameUnitPower.DeathEnergy && amount > 0)
            {
                // Only gains are raised, so a purchase still costs its price. The result is cut
                // down to a whole number, so 5 energy at a modifier of 1.2 gives 6, and 1 energy
                // at 1.3 gives 1.
                return (int)(amount * mDeathEnergyGainModifier);
            }

            // Every other power type passes through unchanged.
            return amount;
        }
    }
}
