using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Modifies the armor of a GameUnit.
    /// </summary>
    class ModifyArmorEffect : Effect
    {
        /// <summary>
        /// Private member variables
        /// </summary>
        int mAmount;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public ModifyArmorEffect(EffectConfig config, World world)
            : base(config, world)
        {
            // Stays 0 when the config has no "Amount" key, so applying the effect then adjusts
            // armor by zero.
            mAmount = 0;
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
            if (properties.ContainsKey("Amount"))
            {
                // int.Parse throws on a missing number or a non-integer value such as "2.5"; a
                // negative value lowers armor.
                mAmount = int.Parse(properties["Amount"]);
            }
        }       
        
        /// <summary>
        /// Apply the effect.
        /// </summary>
        public override void ApplyEffect()
        {
            // Apply the effect to all the affected guys.
            foreach (GameObject go in mTargets)
            {
                // Dead targets and targets that are not GameUnits are skipped, so only living
                // units get the armor change.
                if ((go.IsDead == false) && (go is GameUnit))
                {
                    ((GameUnit)go).AdjustPowerLevel(GameUnit.GameUnitPower.Armor, mAmount);
                }
            }

            // Set the effect to active
            base.ApplyEffect();
        }

        /// <summary>
        /// Remove the buff when its done.
        /// </summary>
        public override void RemoveEffect()
        {
        }

        /// <summary>
        /// Update the buff, with a game object as the target.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A dead effect does no more work, so base.Update is not reached after the effect has
            // been killed.
            if (mState == EFFECT_STATE_DEAD)
            {
                return;
            }          

            // Continue to update
            base.Update(gameTime);
        }
    }
}
