/*
 * A timed effect that makes each living targeted game unit invulnerable. It floats a green "+"
 * with an invincibility icon over each one. Update compares the current time with the time the
 * effect was applied. Once the duration has passed, RemoveEffect clears the flag on each living
 * unit, shows a red "-", and kills the effect.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class InvincibilityEffect : Effect
    {
        public InvincibilityEffect(EffectConfig config, World world)
            : base(config, world)
        {
            // The 5-second default is set before SetFromConfig, so a "Duration" property overrides
            // it.
            mDuration = 5.0f;
            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("Duration"))
            {
                // The invariant culture makes "2.5" parse the same way whatever the machine's
                // locale.
                mDuration = float.Parse(properties["Duration"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        public override void ApplyEffect()
        {
            foreach (GameObject target in mTargets)
            {
                if (target.IsDead)
                    continue;

                if (target is GameUnit)
                {
                    ((GameUnit)target).Invulnerable = true;

                    // Show text to indicate invincibility has been added
                    Vector2 spawnPos = target.Position;
                    spawnPos.Y = target.GetBoundingBox().Y;
                    // The text starts at the top edge of the target's bounding box and drifts
                    // upward at 2 per update.
                    SpriteTextEffect ste = new SpriteTextEffect(LADGame.Game, mWorld, "+", spawnPos, new Vector2(0, -2), Color.Green, 2.0f, "invincibility", 0.8f);
                }
            }
            base.ApplyEffect();
        }

        public override void RemoveEffect()
        {
            foreach (GameObject target in mTargets)
            {
                // Targets that died during the effect are skipped, and their flag is left as it
                // is.
                if (target.IsDead)
                    continue;

                if (target is GameUnit)
                {
                    ((GameUnit)target).Invulnerable = false;

                    // Show text to indicate invincibility has been removed
                    Vector2 spawnPos = target.Position;
                    spawnPos.Y = target.GetBoundingBox().Y;
                    SpriteTextEffect ste = new SpriteTextEffect(LADGame.Game, mWorld, "-", spawnPos, new Vector2(0, -2), Color.Red, 2.0f, "invincibility", 0.8f);
                }
            }

            Kill();
        }


        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
                return;

            base.Update(gameTime);
            // The time is recorded after base.Update, then measured from the apply time.
            mLastUpdate = gameTime.TotalGameTime.TotalSeconds;

            // If the effect is applied at 10.0 s with a 5 s duration, it is removed on the first
            // update at or after 15.0 s.
            if (mLastUpdate - mEffectApplyTime >= mDuration)
            {
                RemoveEffect();
            }
        }

    }
}
