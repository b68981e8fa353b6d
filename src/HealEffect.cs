/*
 * Heals each target unit that is below its maximum health by a configured amount and shows the
 * gain as floating green text.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class HealEffect : Effect
    {
        /// <summary>
        /// Stays 0 unless the properties give HealAmount, and at 0 ApplyEffect heals nothing.
        /// </summary>
        private int mHealAmount;

        public HealEffect(EffectConfig config, World world)
            : base(config, world)
        {
            mDuration = 0;
            mHealAmount = 0;
            
            SetFromConfig(config);
        }


        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);

            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("HealAmount"))
            {
                // int.Parse throws on a value that is not a whole number.
                mHealAmount = int.Parse(properties["HealAmount"]);
            }
        }

        public override void ApplyEffect()
        {
            GameUnit gameUnit;
            Vector2 drawPos;
            foreach (GameObject target in mTargets)
            {
                if (target is GameUnit)
                {
                    gameUnit = ((GameUnit)target);
                    // A unit already at full health gets neither heal nor text.
                    if (mHealAmount > 0 && gameUnit.Health < gameUnit.MaxHealth)
                    {
                        gameUnit.AdjustHealth(mHealAmount);

                        drawPos = target.Position;
                        // The text starts at the top edge of the box and drifts upward; a heal of
                        // 25 reads +25.
                        drawPos.Y = target.GetBoundingBox().Y;
                        new SpriteTextEffect(LADGame.Game, mWorld, "+" + mHealAmount, drawPos, new Vector2(0, -2), Color.Green, 2, "health", 0.8f);
                    }
                }
            }
        }
    }
}
