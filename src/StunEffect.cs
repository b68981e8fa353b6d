/*
 * Stuns units for a set time. ApplyEffect forces each eligible target into STUNNED, stops it,
 * holds its flinch animation, resets its active ability's charge and puts a swirl animation over
 * its head. Update ends the stun once the duration has passed since the effect was applied.
 * RemoveEffect then marks the effect dead, kills the last swirl made and returns units still
 * stunned to IDLE.
 */
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class StunEffect : Effect
    {
        /// <summary>
        /// Holds only the swirl of the last target handled, so only that one is killed by
        /// RemoveEffect; the other swirls end by their own Duration.
        /// </summary>
        private AnimatedEffect mStunAnimationEffect;

        public StunEffect(EffectConfig config, World world)
            : base(config, world)
        {
            mStunAnimationEffect = null;
            // Two seconds unless StunDuration is given.
            mDuration = 2;

            SetFromConfig(config);
        }


        public override void SetFromConfig(EffectConfig config)
        {
            // Parsed with invariant culture, so 1.5 reads the same under any locale.
            if (config.Properties.ContainsKey("StunDuration"))
            {
                mDuration = float.Parse(config.Properties["StunDuration"], System.Globalization.CultureInfo.InvariantCulture);
            }

            base.SetFromConfig(config);
        }

        public override void ApplyEffect()
        {
            GameUnit gameUnit;
            Ability ability;
            foreach (GameObject target in mTargets)
            {
                // Skipped targets get no stun, no swirl and no charge reset.
                if(target.IsDead || target is SafePointCrystal || target.Invulnerable || target.State.State == (int)GameUnit.UnitStates.DYING || mSource == target)
                {
                    continue;
                }

                gameUnit = (GameUnit)target;
                if (!gameUnit.CanBeStunned)
                {
                    continue;
                }
                // A unit already headed for DEAD is not forced into STUNNED, so the stun cannot undo
                // a death.
                if(target.State.NextState != (int)GameUnit.UNIT_STATE.DEAD)
                    target.State.forceStateChange((int)GameUnit.UNIT_STATE.STUNNED);
                gameUnit.SetXVelocity(0);
                gameUnit.SetYVelocity(0);
                gameUnit.SetAnimation("Flinch", true);
                // Holding the last flinch frame keeps the unit in that pose until RemoveEffect
                // clears it.
                target.CurAnimation.HoldLastFrame = true;
                ability = gameUnit.ActiveAbility;
                if (ability != null)
                {
                    // Clears the charge of the unit's active ability.
                    ability.ResetCharge();
                }

                //Add in the stun effect
                var stunSpriteSheet = LADGame.Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("Sprites\\Effects\\Stun\\stun_swirl");
                var stunAnimation = new Animation("Stun",
                    stunSpriteSheet,
                    LADGame.Game.SpriteBatch,
                    0,7,
                        8.0f,
                        0.25f,
                        true);

                stunAnimation.FrameOrigin = new Vector2(.52f, .9f);
                var stunEffect = new AnimatedEffect(LADGame.Game, mWorld, stunAnimation,
                    (target as GameUnit).GetOverheadEffectPos());
                // The swirl lasts as long as the stun itself.
                stunEffect.Duration = mDuration;
                mWorld.AddGameObject(stunEffect);

                mStunAnimationEffect = stunEffect;
            }

            base.ApplyEffect();
        }

        public override void RemoveEffect()
        {
            // Marking the effect dead first makes later Update calls return at once.
            mState = EFFECT_STATE_DEAD;

            if(mStunAnimationEffect != null)
                mStunAnimationEffect.Die();
            

            GameUnit gameUnit;
            foreach (GameObject target in mTargets)
            {
                // Only units still held in the stun are released: one skipped above (the source,
                // an invulnerable or crystal target), dead or dying, or already out of the stun
                // keeps its state.
                if (target.State.State != (int)GameUnit.UNIT_STATE.STUNNED)
                {
                    continue;
                }
                // A player in VengefulDeathMode keeps their state and is not put back to IDLE.
                if (target is Player && ((Player)target).VengefulDeathMode)
                {
                    continue;
                }

                gameUnit = (GameUnit)target;
                // Units that cannot be stunned were never stunned here, so they are left as they
                // are.
                if (!gameUnit.CanBeStunned)
                {
                    continue;
                }
                target.CurAnimation.HoldLastFrame = false;
                // Stunned units come back in IDLE, whatever state they had before the stun.
                target.State.changeState((int)GameUnit.UNIT_STATE.IDLE, 0);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
            {
                return;
            }

            base.Update(gameTime);
            mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            // Example: a 2 second stun applied at 40 s ends on the first update at or after 42 s.
            if (mLastUpdate - mEffectApplyTime >= mDuration)
            {
                RemoveEffect();
            }
        }

    }
}
