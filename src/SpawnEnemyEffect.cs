#region File Description
//-----------------------------------------------------------------------------
// SpawnEnemyEffect.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Life_After_Death_Windows_Client
{
    public class SpawnEnemyEffect: Effect
    {
        #region Effect Methods
        public SpawnEnemyEffect(EffectConfig config, World world) : base(config, world)
        {
            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
        }

        /// <summary>
        /// Picks one name at random from the comma-separated EnemyTypes property, spawns that enemy
        /// at the source's X with Y 0, then kills itself so it acts only once.
        /// </summary>
        public override void ApplyEffect()
        {
            EnemyWaveController enemyController = mWorld.WaveController;
            // A missing EnemyTypes key throws KeyNotFoundException.
            string enemyTypes = mEffectConfig.Properties["EnemyTypes"];
            // Split keeps spaces, so "A, B" gives "A" and " B".
            string[] types = enemyTypes.Split(',');

            Random random = new Random();
            // Next excludes its bound, so any index from 0 to Length - 1 can come up.
            int randomIdx = random.Next(types.Length);
            string enemyType = types[randomIdx];

            Vector2 pos = new Vector2(0, 0);
            pos.X = mSource.Position.X;

            enemyController.spawnEnemy(enemyType, pos);

            Kill();
        }
        #endregion
       
    }
}
