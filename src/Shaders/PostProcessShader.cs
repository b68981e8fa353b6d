/*
 * Redirects scene drawing into an off-screen target and then copies that target to the back
 * buffer. Callers use BeginDraw before drawing the scene and Apply after it. Both methods are
 * static and rely on LoadContent having run at least once, so that the batch and target exist. A
 * counter of loaded components lets several instances share these resources. Pulsate supplies a
 * sine-based value for animating effect parameters.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shaders
{
    public class PostProcessShader : DrawableGameComponent
    {
        /// <summary>
        /// Static, so all instances share one batch and one target. LoadContent creates each only
        /// once, however many components load, and the target lives until the last of them unloads.
        /// </summary>
        protected static SpriteBatch spriteBatch;
        protected static RenderTarget2D sceneRenderTarget;
        /// <summary>
        /// Counts LoadContent calls not yet matched by UnloadContent.
        /// </summary>
        static int loadedComponents;

        public PostProcessShader(Game game) : base(game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
        }

        protected override void LoadContent()
        {
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            }

            if (sceneRenderTarget == null)
            {
                PresentationParameters presentationParameters =
                    GraphicsDevice.PresentationParameters;

                int width = presentationParameters.BackBufferWidth;
                int height = presentationParameters.BackBufferHeight;
                SurfaceFormat format = presentationParameters.BackBufferFormat;

                // The target matches the back buffer's size, format, depth and multisample
                // settings, so the copy in Apply fills the screen one to one.
                sceneRenderTarget = new RenderTarget2D(
                    GraphicsDevice, width, height,
                    false, format, presentationParameters.DepthStencilFormat, presentationParameters.MultiSampleCount,
                    RenderTargetUsage.DiscardContents);
            }

            loadedComponents++;
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // The count is decremented first, so the target is freed only by the call that brings
            // it to zero.
            if (--loadedComponents == 0)
            {
                sceneRenderTarget.Dispose();
                sceneRenderTarget = null;
            }
        }

        public static void BeginDraw(Game game)
        {
            game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
        }

        public static void Apply(Game game)
        {
            // Unsetting the target sends drawing back to the back buffer, and the scene must be
            // unbound before it can be read as a texture.
            game.GraphicsDevice.SetRenderTarget(null);

            // The scene is also bound to texture slot 1, in addition to being drawn below.
            game.GraphicsDevice.Textures[1] = sceneRenderTarget;

            // Opaque blending makes the copy replace whatever the back buffer held.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            spriteBatch.Draw(sceneRenderTarget, sceneRenderTarget.Bounds, Color.White);
            spriteBatch.End();
        }

        public static float Pulsate(GameTime gameTime, float speed, float min, float max)
        {
            double time = gameTime.TotalGameTime.TotalSeconds * speed;
            // Sine of time times speed is mapped from -1..1 to 0..1 and then scaled into min..max.
            // For example, with min 2 and max 6, a sine of 0 gives 4 and a sine of 1 gives 6.
            float normalizedCycle = ((float)Math.Sin(time) + 1.0f) / 2.0f;
            return min + normalizedCycle * (max - min);
        }
    }
}
