/*
 * Runs a timed spawn event. Construction adds the animated effects to the world at once. Each
 * Update runs those effects and keeps an optional sound playing. Once the duration has passed,
 * counted from the first Update rather than from construction, every spawn action runs once
 * against the world, wave controller and wave rule. The spawner then marks itself dead, which
 * callers read through IsAlive.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// A custom placed object that spawns a looping animated effect somewhere
    /// in the world. It then calls a method of the provided WaveController object.
    /// </summary>
    public class Spawner
    {
        protected World mWorld;

        // Wave controller to tell the controller whent spawning is done
        protected EnemyWaveController mWaveController;

        // Wave rule that makes 
        protected WaveRule mWaveRule;

        protected bool mAlive;
        /// <summary>
        /// These actions run only once, on the frame the duration runs out.
        /// </summary>
        protected List<WaveRule.WaveRuleAction> mSpawnActions;
        protected List<AnimatedEffect> mSpawnEffects;
        protected Vector2 mPosition;
        protected float mDuration; 
        /// <summary>
        /// Zero means the timer has not started yet. Update fills it in on its first call.
        /// </summary>
        protected float mStartTime;
        protected SoundEffectInstance mSpawnerSound;

        // Constructor assumes a single animated effect instead of a list of them
        public Spawner(AnimatedEffect spawnEffect, List<WaveRule.WaveRuleAction> spawnActions,
                       Vector2 position, World world, EnemyWaveController waveController,
                       WaveRule waveRule)
        {
            // The single effect is wrapped in a new one-item list so that init treats both forms
            // the same way.
            List<AnimatedEffect> spawnEffects = new List<AnimatedEffect>();
            spawnEffects.Add(spawnEffect);

            // The timer counts five seconds in game time, starting from the first Update.
            float duration = 5;
            init(spawnEffects, spawnActions, position, world, waveController, waveRule, duration);
        }

        // Constructor assumes duration of five seconds
        public Spawner(List<AnimatedEffect> spawnEffects, List<WaveRule.WaveRuleAction> spawnActions,
                       Vector2 position, World world, EnemyWaveController waveController,
                       WaveRule waveRule)
        {
            float duration = 5;

            init(spawnEffects, spawnActions, position, world, waveController, waveRule, duration);
            
        }

        // General constructor where the user can customize the duration
        public Spawner(List<AnimatedEffect> spawnEffects, List<WaveRule.WaveRuleAction> spawnActions,
                       Vector2 position, World world, EnemyWaveController waveController,
                       WaveRule waveRule, float duration)
        {
            init(spawnEffects, spawnActions, position, world, waveController, waveRule, duration);
        }

        // Initialization code that all constructors use
        private void init(List<AnimatedEffect> spawnEffects, List<WaveRule.WaveRuleAction> spawnActions,
                       Vector2 position, World world, EnemyWaveController waveController,
                       WaveRule waveRule, float duration)
        {
            mAlive = true;
            mWaveController = waveController;
            mPosition = position;
            mSpawnEffects = spawnEffects;
            mSpawnActions = spawnActions;
            mWorld = world;
            mWaveRule = waveRule;
            mDuration = duration;
            mStartTime = 0;
            mSpawnerSound = null;

            // Effects join the world as soon as the spawner is built, before any Update, so they
            // are in the world even if Update never runs.
            foreach (AnimatedEffect spawnEffect in mSpawnEffects)
            {
                mWorld.AddGameObject(spawnEffect);
            }
        }

        public bool IsAlive()
        {
            return mAlive;
        }

        public void SetSpawnerSound(string sound)
        {
            // Any sound already playing is stopped before the reference is replaced, so two
            // spawner sounds never overlap.
            if (mSpawnerSound != null && mSpawnerSound.State == SoundState.Playing)
            {
                mSpawnerSound.Stop();
            }

            mSpawnerSound = SoundManager.Controller.PlaySound(sound, 0.2f);
        }

        public void Update(GameTime gameTime)
        {
            if (mAlive)
            {
                if (mStartTime == 0)
                {
                    mStartTime = (float)gameTime.TotalGameTime.TotalSeconds;
                }

                foreach (AnimatedEffect spawnEffect in mSpawnEffects)
                {
                    spawnEffect.Run(gameTime);
                }

                // A sound that has finished is started again, which keeps it looping for as long
                // as the spawner lives.
                if (mSpawnerSound != null && mSpawnerSound.State != SoundState.Playing)
                {
                    mSpawnerSound.Play();
                }

                // For example, a start time of 12.0 s and a duration of 5 means the actions fire
                // on the first frame where total game time is at least 17.0 s. Setting mAlive to
                // false below stops them from firing again.
                if (gameTime.TotalGameTime.TotalSeconds - mStartTime >= mDuration)
                {
                    foreach (WaveRule.WaveRuleAction spawnAction in mSpawnActions)
                    {
                        spawnAction.executeAction(mWorld, mWaveController, mWaveRule);
                    }

                    if (mSpawnerSound != null && mSpawnerSound.State == SoundState.Playing)
                    {
                        mSpawnerSound.Stop();
                    }

                    mAlive = false; // Object should die, and will get removed by the enemy controller
                }
            }
        }
    }
}
