/*
 * Gives a unit a charge-scaled damage shield shown by an animated aura. ApplyEffect turns the
 * AbilityCharge property into an absorb pool, replaces any existing GlancingArmorEffect on the
 * first target and spawns a wind-up animation. Update keeps the aura on the target, swaps in a
 * one-, two- or three-ring loop as the pool shrinks, and removes the effect when the duration
 * elapses or the pool is empty. ModifyIncomingDamage drains the pool, and RemoveEffect plays the
 * break visuals and kills the effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class GlancingArmorEffect : Effect, IDefensiveModifierEffect
    {
        public static int MIN_DAMAGE_ABSORB_AMOUNT = 10;
        public static int MAX_DAMAGE_ABSORB_AMOUNT = 100;
        private AnimatedEffect mArmorAuraEffect;
        private int mDamageAbsorbAmount;

        public GlancingArmorEffect(EffectConfig config, World world)
            : base(config, world)
        {
            // A zero duration means no time limit unless a Duration property sets one.
            mDuration = 0.0f;
            mArmorAuraEffect = null;
            mDamageAbsorbAmount = 0;

            SetFromConfig(config);
        }

        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);
            SetProperties(config.Properties);
        }

        public override void SetProperties(Dictionary<string, string> properties)
        {
            // Only Duration is read, and base.SetProperties is not called, so mProperties is not
            // replaced here. AbilityCharge reaches mProperties only through SetProperty, which
            // adds to it first. InvariantCulture makes "2.5" parse the same way in every locale.
            if (properties.ContainsKey("Duration"))
                mDuration = float.Parse(properties["Duration"], CultureInfo.InvariantCulture);
        }

        public override void ApplyEffect()
        {
            // Requires at least one target, and the first must be a GameUnit or the cast throws
            // InvalidCastException.
            GameUnit player = (GameUnit)mTargets[0];
            
            // calc in-effect stats (damage absorb amount)
            float charge = mProperties.ContainsKey("AbilityCharge") ? float.Parse(mProperties["AbilityCharge"], CultureInfo.InvariantCulture) :  0;
            // The charge is treated as a percentage: charge 50 gives 10 + (int)(0.5 * 90) = 55,
            // and a missing charge gives the minimum of 10.
            mDamageAbsorbAmount = MIN_DAMAGE_ABSORB_AMOUNT + (int) ((charge / 100.0f) * (MAX_DAMAGE_ABSORB_AMOUNT - MIN_DAMAGE_ABSORB_AMOUNT));

            if (player != null && !player.IsDead)
            {
                // if player already has one, it is overwritten with a new one
                player.RemoveEffect("GlancingArmorEffect");

                SpriteSheet heSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Glancing Armor\\MM_glancing_armor_create");
                Animation heAnim = new Animation("GlancingArmorCreate", heSheet, LADGame.Game.SpriteBatch, 0, 9, 20.0f, 1.0f, false);
                heAnim.FrameOrigin = new Vector2(0.5f, 0.9f);
                mArmorAuraEffect = new AnimatedEffect(LADGame.Game, mWorld, heAnim, player.Position, new Vector2(1, 0), AnimatedEffect.AnimatedEffectType.AnimatedSprite);
                mWorld.AddGameObject(mArmorAuraEffect);
                Vector2 statStart = player.Position;
                statStart.Y = player.GetBoundingBox().Y;
                 new SpriteTextEffect(LADGame.Game, mWorld, "+", statStart, new Vector2(0.0f, -2.0f), Color.Green, 2.0f, "icon_armor", 0.25f);
            }
            
            // Runs after the old effect is removed, so for InstantDuration the base attaches only
            // this new instance.
            base.ApplyEffect();
        }

        public override void RemoveEffect()
        {
            GameUnit player = (GameUnit)mTargets[0];
            // mArmorAuraEffect is only set in ApplyEffect when the target was alive, so this path
            // relies on ApplyEffect having run on a live target. The aura goes even when the
            // target has died since; only the break visuals need a live target.
            mArmorAuraEffect.Die();
            if (!player.IsDead)
            {
                // play breaking animation
                SpriteSheet heSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Glancing Armor\\MM_glancing_armor_break");
                Animation heAnim = new Animation("GlancingArmorBreak", heSheet, LADGame.Game.SpriteBatch, 0, 24, 32.0f, 1.0f, false);
                heAnim.FrameOrigin = new Vector2(0.5f, 0.9f);
                mWorld.AddGameObject(new AnimatedEffect(LADGame.Game, mWorld, heAnim, player.Position, new Vector2(1, 0), AnimatedEffect.AnimatedEffectType.AnimatedSprite));
                Vector2 statStart = player.Position;
                statStart.Y = player.GetBoundingBox().Y;
                new SpriteTextEffect(LADGame.Game, mWorld, "-", statStart, new Vector2(0.0f, -2.0f), Color.Red, 2.0f, "icon_armor", 0.25f);
            }

            // Marks the effect dead so the IsAlive checks in Update stop a second removal in the
            // same frame.
            Kill();
        }

        public override void Update(GameTime gameTime)
        {
            if (mState == EFFECT_STATE_DEAD)
                return;

            base.Update(gameTime);
            // The aura is moved onto the target each frame before its animation is checked.
            mArmorAuraEffect.Position = mTargets[0].Position;

            // update the armor aura ring, only once the "wind up" animation is complete
            if (!mArmorAuraEffect.IsAlive() && mArmorAuraEffect.GetAnimation().Name.Equals("GlancingArmorCreate"))
            {
                // The wind-up animation does not loop. Once it dies, the first ring loop replaces
                // it, and after that the ring count is recalculated every frame.
                updateShieldRingEffect(calculateShieldRing());
            }
            else if (!mArmorAuraEffect.GetAnimation().Name.Equals("GlancingArmorCreate"))
            {
                updateShieldRingEffect(calculateShieldRing());
            }

            mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
            // Elapsed time is measured from the apply time: applied at 10 s with a duration of 5,
            // the effect is removed on the first update at or after 15 s.
            if (mDuration > 0 && (mLastUpdate - mEffectApplyTime) >= mDuration)
            {
                RemoveEffect();
            }

            // A fully drained pool removes the shield before the duration is up, unless the
            // duration check above has already removed it.
            if (mDamageAbsorbAmount == 0 && IsAlive()) { RemoveEffect(); }
        }

        // returns the number between 1 - 3 representing the amount of rings based off the damage absorb amount
        private int calculateShieldRing()
        {
            // The thresholds work out to 66 and 33, so a pool of 55 shows two rings, 100 shows
            // three and 10 shows one.
            if (mDamageAbsorbAmount >= (int)((0.66f) * MAX_DAMAGE_ABSORB_AMOUNT)) { return 3; }
            else if (mDamageAbsorbAmount >= (int)((0.33f) * MAX_DAMAGE_ABSORB_AMOUNT)) { return 2; }
            else { return 1; }
        }

        private void updateShieldRingEffect(int ring)
        {
            string animName = mArmorAuraEffect.GetAnimation().Name;
            // An unchanged ring count keeps the running aura. Otherwise the old aura is killed and
            // a looping animation for the new count is loaded.
            if (animName.Equals("GlancingArmorAura" + ring)) 
                return;
            mArmorAuraEffect.Die();
            GameUnit player = (GameUnit)mTargets[0];
            SpriteSheet heSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Glancing Armor\\MM_glancing_armor" + ring);
            Animation heAnim = new Animation("GlancingArmorAura" + ring, heSheet, LADGame.Game.SpriteBatch, 0, 47, 48.0f, 1.0f, true);
            heAnim.FrameOrigin = new Vector2(0.5f, 0.9f);
            mArmorAuraEffect = new AnimatedEffect(LADGame.Game, mWorld, heAnim, player.Position, new Vector2(1, 0), AnimatedEffect.AnimatedEffectType.AnimatedSprite);
            mWorld.AddGameObject(mArmorAuraEffect);
        }

        public int ModifyIncomingDamage(int damage) 
        {
            // The pool drains by a fixed 2 per hit whatever the damage. A pool of 55 reaches 1
            // after 27 hits and is clamped from -1 to 0 on the 28th, after which Update removes
            // the shield. Damage of 15 comes out as 13.
            mDamageAbsorbAmount -= 2;
            if (mDamageAbsorbAmount < 0)
            {
                mDamageAbsorbAmount = 0;
            }
            return damage - 2; 
        }

    }
}
