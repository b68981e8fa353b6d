/*
 * Pushes game objects away from a source, either spread over mDuration through repeated Update
 * calls or all at once in ApplyEffect. The push size comes from config properties, and the
 * direction comes from ProjectileDirectionX/Y in mProperties or, when both are zero, from each
 * target's facing. Each move writes the position, rebuilds the bounding box from it, clamps the
 * box to the world and then reads the position back from the box. Both paths end in Kill.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Life_After_Death_Windows_Client
{
    public class KnockbackEffect : Effect
    {
        /// <summary>
        /// Total game seconds at the first live Update; zero means the timer has not started yet.
        /// </summary>
        private double mStartTime;
        /// <summary>
        /// Push distance per axis, multiplied component by component with the push direction; it
        /// defaults to 100 on X and 0 on Y, so targets move vertically only when KnockbackAmountY
        /// is set.
        /// </summary>
        private Vector2 mKnockbackAmount;

        public KnockbackEffect(EffectConfig config, World world) : base(config, world)
        {
            this.mKnockbackAmount = new Vector2(100, 0);
            this.mDuration = 1.0f;
            this.mStartTime = 0;
            // The defaults are set first so that the values read from config here replace them.
            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<String, String> properties)
        {
            // Only keys that are present overwrite the defaults; int.Parse throws FormatException
            // for a value that is not an integer, such as "12.5".
            if (properties.ContainsKey("KnockbackAmountX"))
            {
                int x = int.Parse(properties["KnockbackAmountX"]);
                mKnockbackAmount.X = x;
            }
            if (properties.ContainsKey("KnockbackAmountY"))
            {
                int y = int.Parse(properties["KnockbackAmountY"]);
                mKnockbackAmount.Y = y;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive())
                return;
            if (mStartTime == 0)
                mStartTime = gameTime.TotalGameTime.TotalSeconds;
            double elapsedTime = gameTime.ElapsedGameTime.TotalSeconds;
            // Each frame moves the same share of the full amount as its share of the duration:
            // with amount (100, 0), a 1 s duration and a 1/60 s frame, X moves about 1.67, which
            // adds up to about 100 over the second.
            Vector2 KnockAmount = new Vector2(mKnockbackAmount.X * (float)(elapsedTime / mDuration), mKnockbackAmount.Y * (float)(elapsedTime / mDuration));

            Vector2 projDir = new Vector2(0f, 0f);
            if (mProperties.ContainsKey("ProjectileDirectionX"))
            {
                // InvariantCulture makes "0.5" parse with a dot whatever the machine's locale is.
                projDir.X = float.Parse(mProperties["ProjectileDirectionX"], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (mProperties.ContainsKey("ProjectileDirectionY"))
            {
                projDir.Y = float.Parse(mProperties["ProjectileDirectionY"], System.Globalization.CultureInfo.InvariantCulture);
            }
            foreach(GameObject gameObject in mTargets)
            {
                Vector2 curPos = gameObject.Position;
                Vector2 curDir = gameObject.Direction;

                // With no projectile direction, each target is pushed opposite to the way it faces.
                Vector2 pushDir = projDir;
                if (projDir.X == 0f && projDir.Y == 0f)
                    pushDir = -1f * curDir;
                curPos.X = curPos.X + KnockAmount.X * pushDir.X;
                curPos.Y = curPos.Y + KnockAmount.Y * pushDir.Y;
                // The position is clamped first, then the box is rebuilt, clamped and written
                // back, and the position is taken from the box so that the two agree inside the
                // world.
                curPos = mWorld.ClampToWorld(curPos);
                gameObject.Position = curPos;
                gameObject.SetBoundingBoxFromPosition();
                Rectangle world_bound = mWorld.ClampBoundingBoxToWorld(gameObject.GetBoundingBox());
                gameObject.SetBoundingBox(world_bound);
                gameObject.SetPositionFromBoundingBox();
            }
            base.Update(gameTime);
            // Kill runs only once the time since mStartTime reaches mDuration, and only after
            // base.Update has run for this frame.
            if (gameTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration)
                Kill();
        }

        public override void ApplyEffect()
        {
            Vector2 projDir = new Vector2(0f, 0f);
            if (mProperties.ContainsKey("ProjectileDirectionX"))
            {
                projDir.X = float.Parse(mProperties["ProjectileDirectionX"], System.Globalization.CultureInfo.InvariantCulture);
            }
            if (mProperties.ContainsKey("ProjectileDirectionY"))
            {
                projDir.Y = float.Parse(mProperties["ProjectileDirectionY"], System.Globalization.CultureInfo.InvariantCulture);
            }
            // The loop walks backwards so that RemoveAt(i) never shifts an entry that is still to
            // be visited.
            for (int i = mTargets.Count - 1; i >= 0; i--)
            {
                GameObject gameObject = mTargets[i];
                GameUnit gameUnit = null;
                if (gameObject is GameUnit)
                {
                    gameUnit = (GameUnit)gameObject;
                }
                // Objects that are not units are always pushed; units that cannot be knocked back
                // are removed from mTargets instead.
                if (gameUnit == null || (gameUnit != null && gameUnit.CanKnockback))
                {
                    Vector2 curPos = gameObject.Position;
                    Vector2 curDir = gameObject.Direction;
                    Vector2 sourceDir = mSource.Direction;
                    // The final boss pushes the player along the boss's own facing rather than
                    // opposite the player's facing. Each target gets its own direction.
                    Vector2 pushDir = projDir;
                    if (mSource is FinalBossEnemy && gameObject is Player)
                    {
                        if (projDir.X == 0 && projDir.Y == 0)
                        {
                            pushDir = sourceDir;
                        }
                    }
                    else
                    {
                        if (projDir.X == 0f && projDir.Y == 0f)
                            pushDir = -1f * curDir;
                    }
                    // The full amount is applied at once: amount (100, 0) on a target facing (1,
                    // 0) with no projectile direction gives a push direction of (-1, 0), which
                    // moves the target 100 to the left.
                    curPos.X = curPos.X + mKnockbackAmount.X * pushDir.X;
                    curPos.Y = curPos.Y + mKnockbackAmount.Y * pushDir.Y;
                    gameObject.Position = curPos;
                    gameObject.SetBoundingBoxFromPosition();
                    Rectangle world_bound = mWorld.ClampBoundingBoxToWorld(gameObject.GetBoundingBox());
                    gameObject.SetBoundingBox(world_bound);
                    gameObject.SetPositionFromBoundingBox();
                }
                else
                {
                    mTargets.RemoveAt(i);
                }
            }
            // The effect ends after this single push, unlike Update, which runs for mDuration.
            Kill();
        }
    }
}
