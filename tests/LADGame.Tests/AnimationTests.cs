using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    public class AnimationTests
    {
        static double sClock;

        static GameTime Tick(double seconds = 0.1)
        {
            sClock += seconds;
            return new GameTime(TimeSpan.FromSeconds(sClock), TimeSpan.FromSeconds(seconds));
        }

        static SpriteSheet Sheet(int frames)
        {
            var rects = new List<Rectangle>();
            for (int i = 0; i < frames; i++)
                rects.Add(new Rectangle(i * 10, 0, 10, 20));
            return new SpriteSheet(null, rects);
        }

        static Animation Play(bool repeat, bool hold, bool reverse = false)
        {
            var anim = new Animation("Test", Sheet(8), null, 2, 4, 10f, 1f, repeat, hold, Vector2.Zero, reverse);
            anim.Start();
            return anim;
        }

        [Fact]
        public void StepsFromStartToEndFrameOneFramePerTick()
        {
            var anim = Play(false, false);
            Assert.Equal(3, anim.NumFrames);
            Assert.Equal(new Rectangle(20, 0, 10, 20), anim.SourceRect);
            anim.Update(Tick());
            Assert.True(anim.ChangedFrame);
            Assert.Equal(1, anim.CurFrame);
            Assert.Equal(30, anim.SourceRect.X);
            anim.Update(Tick(0.01));
            Assert.False(anim.ChangedFrame);
            Assert.Equal(1, anim.CurFrame);
            GameTime frame = Tick();
            anim.Update(frame);
            anim.Update(frame);
            Assert.True(anim.ChangedFrame);
            Assert.Equal(2, anim.CurFrame);
        }

        [Fact]
        public void NonRepeatingAnimationStopsOnFrameZeroUnlessItHoldsTheLastFrame()
        {
            var anim = Play(false, false);
            var held = Play(false, true);
            for (int i = 0; i < 3; i++) { anim.Update(Tick()); held.Update(Tick()); }
            Assert.False(anim.IsRunning());
            Assert.Equal(0, anim.CurFrame);
            Assert.False(held.IsRunning());
            Assert.Equal(2, held.CurFrame);
        }

        [Fact]
        public void RepeatingAnimationWrapsAndKeepsRunning()
        {
            var anim = Play(true, false);
            for (int i = 0; i < 3; i++) anim.Update(Tick());
            Assert.True(anim.IsRunning());
            Assert.Equal(0, anim.CurFrame);
            Assert.True(anim.ChangedFrame);
        }

        [Fact]
        public void APlainFadeOutEffectFadesOverItsDurationAndThenEnds()
        {
            var fade = new AnimatedEffect(null, null, new Animation("Test", Sheet(8), null, 2, 4, 10f, 1f, false),
                Vector2.Zero, new Vector2(1, 0), AnimatedEffect.AnimatedEffectType.FadeOut, 4f);
            fade.Run(Tick());
            fade.Run(Tick(2));
            Assert.Equal(0.5f, (float)typeof(AnimatedEffect).GetField("mAlpha", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fade), 3);
            Assert.True(fade.IsAlive());
            fade.Run(Tick(2.5));
            Assert.False(fade.IsAlive());
        }

        [Fact]
        public void ReversePlaysFromTheEndFrameAndResetRewinds()
        {
            var anim = Play(false, false, true);
            Assert.Equal(40, anim.SourceRect.X);
            anim.Update(Tick());
            Assert.Equal(30, anim.SourceRect.X);
            anim.Stop();
            anim.Update(Tick());
            Assert.Equal(1, anim.CurFrame);
            anim.Reset();
            Assert.Equal(0, anim.CurFrame);
            Assert.Equal(40, anim.SourceRect.X);
        }
    }
}
