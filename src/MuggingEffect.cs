/*
 * Drains enemies touching the player while healing the player. Every 0.1 seconds, each enemy
 * touching the player takes a melee hit and the player gets a heal, both sized by the
 * AbilityCharge property. ApplyEffect does nothing; all the work happens in Update, which builds a
 * fresh MeleeAttackEffect and HealEffect per enemy on each tick and applies them at once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    public class MuggingEffect : Effect
    {
        private static readonly int DAMAGE_MIN = 5;
        private static readonly int DAMAGE_MAX = 15;

        private static readonly int HEAL_MIN = 5;
        private static readonly int HEAL_MAX = 15;

        public MuggingEffect(EffectConfig config, World world)
            : base(config, world)
        {

            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
        }

        public override void ApplyEffect()
        {
            
        }

        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
            {
                return;
            }

            base.Update(gameTime);
            // Ticks are spaced at least 0.1 s apart because mLastUpdate is set only after a tick's
            // work is done.
            if (gameTime.TotalGameTime.TotalSeconds >= mLastUpdate + .1f)
            {
                // With no enemy touching the player, a tick only moves mLastUpdate.
                List<Enemy> enemies = mWorld.FindEnemiesCollidingWithPlayer(20);
                foreach(var enemy in enemies)
                {
                    float charge = 0.0f;//Specific to the player's ultimate, but for now probably would never be anything else
                    if (mProperties.ContainsKey("AbilityCharge"))
                    {
                        charge = float.Parse(mProperties["AbilityCharge"], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Example: a charge of 0.5 gives 5 + (int)(0.5 * 10) = 10 damage and the same
                    // 10 heal; with no AbilityCharge the charge is 0, giving 5 each.
                    int DamageAmount = DAMAGE_MIN + (int)(charge * (DAMAGE_MAX - DAMAGE_MIN));
                    int HealAmount = HEAL_MIN + (int)(charge * (DAMAGE_MAX - DAMAGE_MIN));

                    //Do a melee effect
                    Effect.EffectConfig attackEffectConfig = new Effect.EffectConfig();
                    attackEffectConfig.Id = "MeleeAttackEffect";
                    attackEffectConfig.Properties.Add("Damage", DamageAmount + "");

                    Effect meleeAttack = Effect.CreateEffect(attackEffectConfig, mWorld);
                    meleeAttack.AddTarget(enemy);
                    meleeAttack.ApplyEffect();

                    //Do a heal effect on yourself
                    Effect.EffectConfig healEffectConfig = new Effect.EffectConfig();
                    healEffectConfig.Id = "HealEffect";
                    healEffectConfig.Properties.Add("HealAmount", HealAmount + "");

                    Effect healEffect = Effect.CreateEffect(healEffectConfig, mWorld);
                    // Each enemy touching the player adds its own heal, so two enemies give the
                    // player two heals per tick.
                    healEffect.AddTarget(mWorld.GetPlayer());
                    healEffect.ApplyEffect();
                }

                mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            }
        }

    }
}
