/*
 * Sets a unit's move speed modifier for a limited time, then puts it back to 1. ApplyEffect sets
 * the configured modifier on each living target unit and shows a green +. Update counts the
 * seconds since the effect was applied. RemoveEffect resets the modifier, shows a red - and kills
 * the effect.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class MoveSpeedModifierEffect : Effect
    {
        private float mMoveSpeedModifier;

        public MoveSpeedModifierEffect(EffectConfig config, World world)
            : base(config, world)
        {
            // These defaults of 5 seconds and a modifier of 1 hold unless the properties override
            // them.
            mDuration = 5;
            mMoveSpeedModifier = 1;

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
                // Invariant culture makes 0.5 parse the same under any system locale.
                mDuration = float.Parse(properties["Duration"], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("MoveSpeedModifier"))
            {
                mMoveSpeedModifier = float.Parse(properties["MoveSpeedModifier"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public override void ApplyEffect()
        {
            Vector2 drawPos;
            foreach (var target in mTargets)
            {
                if (!target.IsDead && target is GameUnit)
                {
                    GameUnit targ = ((GameUnit)target);
                    targ.MoveSpeedModifier = mMoveSpeedModifier;

                    drawPos = target.Position;
                    drawPos.Y = target.GetBoundingBox().Y;
                    new SpriteTextEffect(LADGame.Game, mWorld, "+", drawPos, new Vector2(0, -2), Color.Green, 2, "speed", .8f);
                }
            }
            base.ApplyEffect();
        }

        public override void RemoveEffect()
        {
            Vector2 drawPos;
            foreach (var target in mTargets)
            {
                if (!target.IsDead && target is GameUnit)
                {
                    GameUnit targ = ((GameUnit)target);
                    // The reset is to 1, not to whatever value the unit had before.
                    targ.MoveSpeedModifier = 1;

                    drawPos = target.Position;
                    drawPos.Y = target.GetBoundingBox().Y;
                    new SpriteTextEffect(LADGame.Game, mWorld, "-", drawPos, new Vector2(0, -2), Color.Red, 2, "speed", .8f);
                }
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
            mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            // Example: applied at 10 s with a duration of 5, the effect ends on the first update
            // at or after 15 s.
            if (mLastUpdate - mEffectApplyTime >= mDuration)
            {
                RemoveEffect();
            }
        }
    }
}
