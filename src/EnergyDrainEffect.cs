/*
 * A one-shot effect: when applied, it adjusts the SpecialEnergy power level of each living
 * GameUnit target by the configured Amount and then kills itself. Dead targets and targets that
 * are not units are skipped.
 */
using System.Collections.Generic;

namespace Life_After_Death_Windows_Client
{
    class EnergyDrainEffect : Effect
    {
        private int mAmount;
        public EnergyDrainEffect(Effect.EffectConfig config, World world) : base(config, world)
        {
            // Without an "Amount" property, the adjustment stays 0.
            mAmount = 0;
            
            this.SetFromConfig(config);
        }

        public override void SetFromConfig(Effect.EffectConfig config)
        {
            base.SetFromConfig(config);
            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("Amount"))
            {
                // int.Parse throws FormatException when the value is not a whole number.
                mAmount = int.Parse(properties["Amount"]);
            }

        }

        public override void ApplyEffect()
        {
            foreach (GameObject target in mTargets)
            {
                if (!target.IsDead && target is GameUnit)
                {
                    ((GameUnit)target).AdjustPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, mAmount);
                }
            }
            // The effect ends right after one application, so targets are adjusted only once.
            Kill();
        }

        public override void RemoveEffect()
        {
            foreach (GameObject target in mTargets)
            {
                if (!target.IsDead)
                {
                }
            }
            Kill();
        }

    }
}
