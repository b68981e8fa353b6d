/*
 * Checks frame stepping in Animation and AnimatedEffect against a clock the test controls, then
 * draws sprites, text, HUD bars and shapes into an offscreen target and checks the pixels. The
 * clock tests need no device. The drawing tests run inside F.OnGame because Render uses the game's
 * graphics device and sprite batch. Sheet lays frames 10 pixels wide side by side, so SourceRect.X
 * shows which sheet frame is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Life_After_Death_Windows_Client.UI.HudElements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>Animations stepping through sheets, and sprites, text, HUD bars and shapes drawn on the game's device.</summary>
    [Collection("Game")]
    public class AnimationTests
    {
        readonly GameFixture F;

        public AnimationTests(GameFixture fixture)
        {
            F = fixture;
        }

        /// <summary>
        /// Shared by every test in the class, so total game time only ever grows; Tick adds its
        /// step and also passes that step as the elapsed time.
        /// </summary>
        static double sClock;

        static GameTime Tick(double seconds = 0.1)
        {
            sClock += seconds;
            return new GameTime(TimeSpan.FromSeconds(sClock), TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Frame i starts at x i*10, so frame 4 starts at x 40; the sheet has no texture.
        /// </summary>
        static SpriteSheet Sheet(int frames)
        {
            var rects = new List<Rectangle>();
            for (int i = 0; i < frames; i++)
                rects.Add(new Rectangle(i * 10, 0, 10, 20));
            return new SpriteSheet(null, rects);
        }

        /// <summary>
        /// Every test animation plays frames 2 to 4 of an 8-frame sheet at 10 frames a second, so
        /// one default Tick of 0.1 s is one frame.
        /// </summary>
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
            // The animation's frame 0 is sheet frame 2, at x 20.
            Assert.Equal(new Rectangle(20, 0, 10, 20), anim.SourceRect);
            anim.Update(Tick());
            Assert.True(anim.ChangedFrame);
            Assert.Equal(1, anim.CurFrame);
            Assert.Equal(30, anim.SourceRect.X);
            // 0.01 s is a tenth of a frame, too little to advance.
            anim.Update(Tick(0.01));
            Assert.False(anim.ChangedFrame);
            Assert.Equal(1, anim.CurFrame);
            GameTime frame = Tick();
            // The same GameTime passed twice advances only once: CurFrame reaches 2 and goes no
            // further, and ChangedFrame still reports the change.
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
            // Three one-frame ticks carry each animation past its end frame.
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
            // The third tick wraps back to frame 0, and that counts as a frame change.
            Assert.Equal(0, anim.CurFrame);
            Assert.True(anim.ChangedFrame);
        }

        [Fact]
        public void APlainFadeOutEffectFadesOverItsDurationAndThenEnds()
        {
            // A 4 s fade. Two seconds after its first Run, alpha is half (0.5), read from the
            // private mAlpha to three decimals. After 4.5 s more, past the duration, the effect is
            // no longer alive.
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
            // In reverse it starts on the end frame (sheet frame 4, x 40) and steps down to x 30.
            var anim = Play(false, false, true);
            Assert.Equal(40, anim.SourceRect.X);
            anim.Update(Tick());
            Assert.Equal(30, anim.SourceRect.X);
            anim.Stop();
            // A stopped animation does not advance on Update.
            anim.Update(Tick());
            Assert.Equal(1, anim.CurFrame);
            // Reset goes back to frame 0, which in reverse is x 40 again.
            anim.Reset();
            Assert.Equal(0, anim.CurFrame);
            Assert.Equal(40, anim.SourceRect.X);
        }

        /// <summary>Draws with the game's sprite batch into a cleared target (run on the game's thread) and returns its pixels.</summary>
        Color[] Render(int width, int height, Action draw)
        {
            GraphicsDevice device = F.Game.GraphicsDevice;
            using (var target = new RenderTarget2D(device, width, height))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                // PointClamp samples whole texels, so a stretched texture keeps exact colours
                // instead of blending neighbours.
                F.Game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                draw();
                F.Game.SpriteBatch.End();
                // The target is unbound before its pixels are read back.
                device.SetRenderTarget(null);
                var pixels = new Color[width * height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>The rightmost column of the pixels that holds anything drawn.</summary>
        static int Right(Color[] pixels, int width)
        {
            // Pixel index i lies in column i % width; Max throws if nothing was drawn.
            return Enumerable.Range(0, pixels.Length).Where(i => pixels[i].A > 0).Max(i => i % width);
        }

        [Fact]
        public void ASpriteDrawsOnlyItsSourceRegionAndScaledTextAdvancesByTheScaledGlyphs()
        {
            F.OnGame(() =>
            {
                using var texture = new Texture2D(F.Game.GraphicsDevice, 2, 1);
                texture.SetData(new[] { Color.Red, Color.Blue });
                // The source rectangle picks only the blue texel, which is stretched over the 2x2
                // target.
                var sprite = new Sprite(texture, F.Game.SpriteBatch) { SourceRect = new Rectangle(1, 0, 1, 1) };
                Assert.All(Render(2, 2, () => sprite.Draw(new Rectangle(0, 0, 2, 2))), p => Assert.Equal(Color.Blue, p));

                var text = new SpriteTextEffect(F.Game, F.Running.GetWorld(), "11", Vector2.Zero, Vector2.Zero, Color.White, 2, false);
                text.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                int right = Right(Render(128, 80, text.Draw), 128);
                text.SetScale(2);
                // A drawing whose last lit column is r spans r+1 columns; at twice the scale it
                // spans 2r+2, so its last column is 2r+1 (20 becomes 41).
                Assert.Equal(2 * right + 1, Right(Render(128, 80, text.Draw), 128));
            });
        }

        [Fact]
        public void AVisibleHudBarAndAFilledRectangleDrawOpaqueWithoutANewTexturePerDraw()
        {
            // _resources is the device's internal list of graphics resources; its count is
            // compared before and after drawing to show that two shape draws add none.
            var resources = (IList)typeof(GraphicsDevice).GetField("_resources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F.Game.GraphicsDevice);
            F.OnGame(() =>
            {
                Texture2D white = F.Game.Content.Load<Texture2D>(@"Sprites\1x1rect");
                // At 100 percent full, the white bar covers every pixel of the 4x4 target.
                var bar = new HudBarMeter(new Rectangle(0, 0, 4, 4), new Rectangle(0, 0, 4, 4), white, white, F.Game, true) { PercentFull = 100 };
                Assert.All(Render(4, 4, bar.Run), p => Assert.Equal(Color.White, p));

                var shape = new RectangleShape(new Rectangle(0, 0, 4, 4), Color.Red, F.Game);
                int count = resources.Count;
                Assert.All(Render(4, 4, () => { shape.Draw(); shape.Draw(); }), p => Assert.Equal(Color.Red, p));
                Assert.Equal(count, resources.Count);
            });
        }

        [Fact]
        public void APostProcessComponentUnloadingLeavesTheSharedSceneTargetToTheOthers()
        {
            // sceneRenderTarget is static and shared by every post-process component, so disposing
            // one BloomComponent has to leave it undisposed.
            FieldInfo scene = typeof(Shaders.PostProcessShader).GetField("sceneRenderTarget", BindingFlags.NonPublic | BindingFlags.Static);
            F.OnGame(() =>
            {
                var other = new Shaders.BloomComponent(F.Game);
                other.Initialize();
                other.Dispose();
                Assert.False(((RenderTarget2D)scene.GetValue(null)).IsDisposed);
            });
        }
    }
}
