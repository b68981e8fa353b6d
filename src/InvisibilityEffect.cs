/*
 * Makes its target units invisible for a limited time. ApplyEffect hides each living GameUnit
 * target and shows a "+Invisible" text. Update compares the time since mEffectApplyTime with
 * mDuration each frame, and once it is reached RemoveEffect makes the units visible again, shows
 * "-Invisible" and kills the effect.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class InvisibilityEffect : Effect
    {
        public InvisibilityEffect(Effect.EffectConfig config, World world)
            : base(config, world)
        {
            // Default of five seconds, replaced by a "Duration" property when the config has one.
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
                mDuration = float.Parse(properties["Duration"], System.Globalization.CultureInfo.InvariantCulture);
        }
        
        public override void ApplyEffect()
        {
            Vector2 Position;
            foreach (GameObject target in mTargets)
            {
                // Dead targets and non-unit objects are skipped; a target that dies before removal
                // is skipped then too, so it is not made visible again.
                if (!target.IsDead && target is GameUnit)
                {
                    ((GameUnit)target).IsVisible = false;
                    Position = target.Position;
                    // The text starts at the top of the target's bounding box rather than at its
                    // position.
                    Position.Y = target.GetBoundingBox().Y;
                    new TextEffect(LADGame.Game, mWorld, "+Invisible", 
                        Position, new Vector2(0, -2), Color.Green);
                }
            }
            base.ApplyEffect();
        }

        public override void RemoveEffect()
        {
            Vector2 Position;
            foreach (GameObject target in mTargets)
            {
                if (!target.IsDead && target is GameUnit)
                {
                    ((GameUnit)target).IsVisible = true;
                    Position = target.Position;
                    Position.Y = target.GetBoundingBox().Y;
                    new TextEffect(LADGame.Game, mWorld, "-Invisible", 
                        Position, new Vector2(0, -2), Color.Red);
                }
            }
            Kill();
        }

        public override void Update(GameTime gameTime)
        {
            // After RemoveEffect has killed the effect, later frames stop here so the removal does
            // not repeat.
            if (this.mState == EFFECT_STATE_DEAD)
                return;

            base.Update(gameTime);
            this.mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            // Example: applied at 30.0 s with the default duration, removal happens on the first
            // update at or after 35.0 s.
            if ((this.mLastUpdate - this.mEffectApplyTime) >= mDuration)
                RemoveEffect();
        }
    }
}
