/*
 * Kills every unit inside an area once, then removes itself. SetFromConfig reads the area's shape,
 * the circle radius and the rectangle source from the config's properties. ApplyEffect gathers the
 * units in that area from the World, kills or damages each of them, and calls Kill, so the effect
 * acts a single time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Life_After_Death_Windows_Client
{
    public class AoEKillEffect : Effect
    {
        public enum AoEKillRegionType
        {
            Circle,
            Rectangle
        }
        private AoEKillRegionType mRegionType;
        private Rectangle mRect;
        private string mRectSource;
        private float mRadius;

        public AoEKillEffect(Effect.EffectConfig config, World world)
            : base(config, world)
        {
            // Defaults used when the config lacks a key: a rectangle region with no source, which
            // makes ApplyEffect find no targets.
            this.mRegionType = AoEKillRegionType.Rectangle;
            this.mRect = new Rectangle();            
            this.mRadius = 0.0f;
            this.mRectSource = "";
            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
            if (config.Properties.ContainsKey("RegionType"))
            {
                // Equals is case-sensitive, so any value other than exactly "Rectangle", such as
                // "rectangle", selects Circle.
                if (config.Properties["RegionType"].Equals("Rectangle"))
                {
                    this.mRegionType = AoEKillRegionType.Rectangle;
                }
                else
                {
                    this.mRegionType = AoEKillRegionType.Circle;
                }
            }

            if (config.Properties.ContainsKey("Radius"))
            {
                // Invariant culture makes "2.5" parse the same way under every machine locale; a
                // malformed value throws FormatException.
                this.mRadius = float.Parse(config.Properties["Radius"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (config.Properties.ContainsKey("RectSource"))
            {
                this.mRectSource = config.Properties["RectSource"];
            }
        }

        public override void ApplyEffect()
        {
            List<GameUnit> targets = new List<GameUnit>();

            if (mRegionType == AoEKillRegionType.Circle)
            {
                targets = mWorld.FindUnitsWithinRange(this.mSource.Position, this.mRadius, false);
            }
            else if (mRegionType == AoEKillRegionType.Rectangle)
            {
                // Only these two sources are recognised; any other value leaves targets empty, so
                // the effect just ends.
                if (mRectSource.Equals("Screen") || mRectSource.Equals("Viewport"))
                {
                    this.mRect = mWorld.Viewport;
                    targets = mWorld.FindUnitsWithinRect(this.mRect, false);
                }
            }

            if (targets.Count > 0)
            {
                foreach (GameUnit target in targets)
                {
                    if (target is ShieldDudeEnemy)
                    {
                        // Shielded enemies survive with half their max health taken off, truncated
                        // by the cast: MaxHealth 101 gives 50.5, which becomes 50 damage.
                        target.DoDamage((int)(0.5f*target.MaxHealth));
                    }                    
                    else
                    {
                        target.Die();
                    }
                }
            }
            
        
            Kill();
        }
    }
}
