using System;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Boss enemy: constructing one registers it as the world's current boss, and dying clears that
    /// slot again.
    /// </summary>
    internal class ShieldDudeEnemy : Enemy
    {
        public enum SHIELD_DUDE_STATE
        {
            TURN = ENEMY_STATE.NEXT,
            ATTACK_RANGED = 12
        }

        public ShieldDudeEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML, EnemyWaveController controller)
            : base(game, world, position, configXML, controller)
        {
            world.SetCurBoss(this);
        }

        /// <summary>
        /// Projectile origin sits on the bounding-box edge the enemy faces, 68 units above its
        /// position.
        /// </summary>
        public override Vector2 GetProjectileSpawnPos()
        {
            // Zero X direction counts as facing right.
            if (mDirection.X < 0)
                mProjectileSpawnPos.X = mBoundingBox.Left;
            else
                mProjectileSpawnPos.X = mBoundingBox.Right;

            mProjectileSpawnPos.Y = mPosition.Y - 68;
            return mProjectileSpawnPos;
        }

        public override void Die()
        {
            // Clearing the boss slot before base.Die keeps the world from holding a boss that is
            // already dying.
            mWorld.SetCurBoss(null);
            base.Die();
        }

        protected override void Think(GameTime gameTime)
        {
            Player player = mWorld.GetPlayer();

            // Only the two shield-dude states pick an animation here; every other state is left to
            // base.Think.
            switch (mState.State)
            {
                case (int)(SHIELD_DUDE_STATE.TURN):
                    changeAnimationSequence("Turn");
                    break;
                case (int)(SHIELD_DUDE_STATE.ATTACK_RANGED):
                    changeAnimationSequence("Attack");
                    break;
            }
            
            base.Think(gameTime);
        }

        /// <summary>
        /// Moves currentAngle toward faceThis by at most turnSpeed per call, taking the shorter way
        /// around the circle.
        /// </summary>
        private static float TurnToFace(Vector2 position, Vector2 faceThis, 
            float currentAngle, float turnSpeed)
        {
            // consider the line extending from the object to
            // the point it should be facing
            float x = faceThis.X - position.X;
            float y = faceThis.Y - position.Y;

            // find the angle of that line, relative to a flat line
            // extending out from the object's position horizontally
            float desiredAngle = (float)Math.Atan2(y, x);
            
            // figure out the difference between the current angle
            // and the desired angle - in other words, how much the
            // object needs to turn to face the point it should be
            // facing
            float difference = WrapAngle(desiredAngle - currentAngle);

            // clamp that between -turnSpeed and turnSpeed
            difference = MathHelper.Clamp(
                difference, -turnSpeed, turnSpeed);

            // apply the change to the current angle, then return
            // the value restricted between +PI and -PI - this is
            // a "fix" to avoid some floating-point precision
            // problems over time
            return WrapAngle(currentAngle + difference);
        }

        /// <summary>
        /// helper function used by TurnToFace - if you pass
        /// it an angle outside the range of -XNA.Pi and XNA.Pi,
        /// it returns the angle WITHIN the range that's equivalent
        /// (example: 3 * XNA.Pi returns -XNA.Pi, 5 * XNA.Pi / 4 returns
        /// -3 * XNA.Pi / 4)
        /// </summary>
        private static float WrapAngle(float radians)
        {
            // Loops instead of a single add, so inputs several turns outside the range still fold
            // into it; an infinite angle would never leave the loop.
            while (radians < -MathHelper.Pi) { radians += MathHelper.TwoPi; }
            while (radians > MathHelper.Pi) { radians -= MathHelper.TwoPi; }

            // once the world has tunred around the object, return
            // that angle
            return radians;
        }
    }
}
