using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
	class DOTEffect : Effect
	{
		// Time in seconds between two damage ticks
		private float mDOTInterval;

		// Total damage to apply across the duration - split evenly over the ticks
		private float mDamage;

		public DOTEffect(EffectConfig config, World world) : base(config, world)
		{
			// These defaults apply when the config leaves out Duration or Interval; an interval of
			// 0 makes a tick fire on every update.
			mDuration = 0.0f;
			mDOTInterval = 0.0f;

			SetFromConfig(config);
		}

		public override void SetFromConfig(Effect.EffectConfig config)
		{
			base.SetFromConfig(config);
			SetProperties(config.Properties);
		}

		public override void SetProperties(Dictionary<string, string> properties)
		{
			// Values are parsed with the invariant culture so decimal points in config files read
			// the same on every locale; a malformed value throws FormatException.
			if (properties.ContainsKey("Damage"))
				mDamage = float.Parse(properties["Damage"], CultureInfo.InvariantCulture);

			if (properties.ContainsKey("Duration"))
				mDuration = float.Parse(properties["Duration"], CultureInfo.InvariantCulture);

			if (properties.ContainsKey("Interval"))
				mDOTInterval = float.Parse(properties["Interval"], CultureInfo.InvariantCulture);
		}

		public override void ApplyEffect()
		{
			List<GameObject> victims = new List<GameObject>();

			foreach (GameObject victim in mTargets)
			{
				// Dead objects and the effect's own source are dropped from the targets before
				// applying, so the effect never damages its caster.
				if (!victim.IsDead && victim != mSource)
					victims.Add(victim);
			}
		
			mTargets = victims;

			base.ApplyEffect();
		}

		public override void RemoveEffect()
		{
			Kill();
			base.RemoveEffect();
		}

		public override void Update(GameTime gameTime)
		{
			if (mState == EFFECT_STATE_DEAD)
				return;

			base.Update(gameTime);
			// The first tick only records the time and deals no damage, since mLastUpdate is still
			// 0 then.
			if (gameTime.TotalGameTime.TotalSeconds - mLastUpdate >= mDOTInterval)
			{
				if (mLastUpdate > 0.0)
				{
					EffectConfig config = new EffectConfig();
					config.Id = "MeleeAttackEffect";
					// Each tick deals Damage divided by the tick count, in whole points; for example
					// Damage 30, Duration 3 and Interval 0.5 give 6 ticks of 5. The count is at least
					// one, so with no Duration each tick deals the whole Damage.
					config.Properties["Damage"] = "" + (int)(mDamage / (mDuration > mDOTInterval ? mDuration / mDOTInterval : 1f));
					Effect damageEffect = CreateEffect(config, mWorld);
					damageEffect.SetSource(mSource);
					damageEffect.SetTargets(mTargets);
					damageEffect.ApplyEffect();
				}

				mLastUpdate = gameTime.TotalGameTime.TotalSeconds;
			}

			// A duration of 0 or less never expires here, so the effect runs until removed
			// elsewhere.
			if (mDuration > 0.0f && mLastUpdate - mEffectApplyTime >= mDuration)
				RemoveEffect();
		}
	}
}
