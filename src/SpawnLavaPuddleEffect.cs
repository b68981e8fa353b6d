/*
 * Spawns a lava puddle where a projectile hit, reading the spot from the ProjectileHitX and
 * ProjectileHitY properties, then kills itself so each application creates one puddle.
 */
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client {
    public class SpawnLavaPuddleEffect : Effect {
        public SpawnLavaPuddleEffect(Effect.EffectConfig config, World world)
            : base(config, world) {
            SetFromConfig(config);
        }
        public override void SetFromConfig(Effect.EffectConfig config) {
            base.SetFromConfig(config);
        }
        public override void ApplyEffect() {            
            // A missing coordinate stays at 0.
            Vector2 lavaPosition = new Vector2(0, 0);
            if (mProperties.ContainsKey("ProjectileHitX")) {
                lavaPosition.X = float.Parse(mProperties["ProjectileHitX"], System.Globalization.CultureInfo.InvariantCulture);
            }
            if(mProperties.ContainsKey("ProjectileHitY")){
                lavaPosition.Y = float.Parse(mProperties["ProjectileHitY"], System.Globalization.CultureInfo.InvariantCulture);
            }

            LavaPuddle newPuddle = new LavaPuddle(lavaPosition, LADGame.Game, mWorld);
            mWorld.AddGameObject(newPuddle);
            Kill();
        }
    }
}
