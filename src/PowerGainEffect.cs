/*
 * An instant effect that adds a configured amount of one power type to each targeted game unit. It
 * also floats a green "+amount" over the unit, with an icon that matches the type. The duration
 * and the amount both start at 0, so a config without a positive "Amount" changes nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class PowerGainEffect : Effect
    {
        private int mAmount;
        private GameUnit.GameUnitPower mPowerType;

        public PowerGainEffect(EffectConfig config, World world)
            : base(config, world)
        {
            mDuration = 0.0f;
            mAmount = 0;
            SetFromConfig(config);
        }
        
        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("Amount"))
            {
                // int.Parse throws if the value is not an integer.
                mAmount = int.Parse(properties["Amount"]);
            }

            if (properties.ContainsKey("PowerType"))
            {
                string pType = properties["PowerType"];
                if (pType.Equals("DeathEnergy"))
                {
                    mPowerType = GameUnit.GameUnitPower.DeathEnergy;
                }
                else if (pType.Equals("SpecialEnergy"))
                {
                    mPowerType = GameUnit.GameUnitPower.SpecialEnergy;
                }
                else
                {
                    // Any string other than the two names above, including a misspelt one, selects
                    // Armor.
                    mPowerType = GameUnit.GameUnitPower.Armor;
                }
            }
        }

        public override void ApplyEffect()
        {
            foreach (GameObject target in mTargets)
            {
                if (target is GameUnit && mAmount > 0)
                {
                    GameUnit tgtUnit = (GameUnit)target;

                    // Show the amount gained above the target
                    Vector2 spawnPos = target.Position;
                    spawnPos.Y = target.GetBoundingBox().Y;

                    // Armor has no icon of its own here, so it keeps the death energy icon.
                    string iconName = "icon_deathenergy_1";
                    if (mPowerType == GameUnit.GameUnitPower.DeathEnergy)
                        iconName = "icon_deathenergy_1";
                    else if (mPowerType == GameUnit.GameUnitPower.SpecialEnergy)
                        iconName = "icon_bnn_1";

                    // Unlike InvincibilityEffect, this does not check IsDead, so dead units also
                    // gain power and show the text.
                    SpriteTextEffect ste = new SpriteTextEffect(LADGame.Game, mWorld, "+" + mAmount, spawnPos, new Vector2(0, -2), Color.Green, 1.0f, iconName, 0.5f);
                    tgtUnit.AdjustPowerLevel(mPowerType, mAmount);
                }
            }
        }
    }
}
