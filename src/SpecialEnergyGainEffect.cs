/*
 * Temporarily scales a unit's special-energy gains by a factor from 1.1 to 1.3 that grows with
 * ability charge. ApplyEffect sets the factor from the AbilityCharge property, ModifyPowerGain
 * applies it to each gain, and Update removes the effect once its duration has passed since it was
 * applied.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using System.Globalization;

namespace Life_After_Death_Windows_Client
{
    class SpecialEnergyGainEffect : Effect, IPowerGainModifierEffect
    {
        public static float MIN_SPECIAL_ENERGY_MODIFIER_AMOUNT = 1.1f;
        public static float MAX_SPECIAL_ENERGY_MODIFIER_AMOUNT = 1.3f;
        float mSpecialEnergyGainModifier;

        public SpecialEnergyGainEffect(EffectConfig config, World world) : base(config, world)
        {
            mDuration = 10.0f;
            // Stays 0 until ApplyEffect computes the factor.
            mSpecialEnergyGainModifier = 0.0f;

            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);

            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<string, string> properties)
        {
            // Overrides the 10-second default, parsed with the invariant culture.
            if (properties.ContainsKey("Duration"))
            {
                mDuration = float.Parse(properties["Duration"], CultureInfo.InvariantCulture);
            }
        }

        public override void ApplyEffect()
        {
            // At least one target is needed, and the cast throws if the first target is not a
            // GameUnit.
            GameUnit target = (GameUnit)mTargets[0];
            float charge = mProperties.ContainsKey("AbilityCharge") ? float.Parse(mProperties["AbilityCharge"], CultureInfo.InvariantCulture) : 0.0f;
            // Example: charge 50 gives 1.1 + 0.5 * 0.2 = 1.2, and charge 0 gives 1.1.
            mSpecialEnergyGainModifier = MIN_SPECIAL_ENERGY_MODIFIER_AMOUNT + (charge / 100.0f) * (MAX_SPECIAL_ENERGY_MODIFIER_AMOUNT - MIN_SPECIAL_ENERGY_MODIFIER_AMOUNT);
            
            if (target != null && !target.IsDead)
            {
                Vector2 pos = target.Position;
                Rectangle bb = target.GetBoundingBox();
            }

            // Do whatever is default from the base class
            base.ApplyEffect();
        }

        public override void RemoveEffect()
        {
            // DO NOT CALL BASE REMOVEEFFECT!!! as it cause the firing speed boost to get removed

            GameUnit target = (GameUnit)mTargets[0];

            if (!target.IsDead)
            {
                Vector2 pos = target.Position;
                Rectangle bb = target.GetBoundingBox();
            }

            Kill();
        }

        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
            {
                return;
            }

            base.Update(gameTime);

            // A duration of 0 or less never expires through this check.
            mLastUpdate = gameTime.TotalGameTime.TotalSeconds;

            // Determine when effect wears off
            if (mDuration > 0.0f && mLastUpdate - mEffectApplyTime >= mDuration)
            {
                RemoveEffect();
            }
        }

        public int ModifyPowerGain(GameUnit.GameUnitPower powerType, int amount)
        {
            if (powerType == GameUnit.GameUnitPower.SpecialEnergy)
            {
                // The cast truncates toward zero: a gain of 7 at 1.2 becomes 8.4 and is returned
                // as 8; other power types pass through unchanged.
                return (int)(amount * mSpecialEnergyGainModifier);
            }

            return amount;
        }
    }
}
