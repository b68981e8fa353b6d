/*
 * A post-process pass that runs the shared scene render target through the "Shaders/Desaturate"
 * effect in two steps. The first step draws into a private target with the size and format of the
 * back buffer, and the second copies that result back onto the scene target. Intensity reaches the
 * effect as the alpha of the draw colour. LoadContent must run before Draw, because it creates the
 * private target and loads the effect, and UnloadContent disposes the target.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Shaders
{
    public class DesaturateComponent : PostProcessShader
    {
        //data to be used as settings to the graphics card
        RenderTarget2D renderTarget;
        Effect desaturateEffect;
        short mIntensity;

        public short Intensity
        {
            get
            {
                return mIntensity;
            }
            set
            {
                // The assigned value is stored first and then capped, so 300 becomes 255.
                if ((mIntensity = value) > 255)
                    mIntensity = 255;
            }
        }


        public DesaturateComponent(Game game) : base(game) { mIntensity = 128; }

        #region Loading Content
        protected override void LoadContent()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            SurfaceFormat format = pp.BackBufferFormat;
            
            // Matching the back buffer lets the scene be copied pixel for pixel. With
            // DiscardContents, the target's contents are not kept once another target is set.
            renderTarget = new RenderTarget2D(GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); 
            
            desaturateEffect = Game.Content.Load<Effect>("Shaders/Desaturate");
            
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            renderTarget.Dispose();
            base.UnloadContent();
        }

        #endregion


        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {
                Viewport viewport = GraphicsDevice.Viewport;

                //prepare the sampler
                GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

                PostProcessShader.Pulsate(gameTime, 4, 0, 255);
                //Render target for first pass
                GraphicsDevice.SetRenderTarget(renderTarget);
                PostProcessShader.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, desaturateEffect);
                // The tint's alpha carries Intensity into the effect as the vertex colour alpha.
                PostProcessShader.spriteBatch.Draw(PostProcessShader.sceneRenderTarget, viewport.Bounds, new Color(255, 255, 255, Intensity));
                PostProcessShader.spriteBatch.End();

                //render target for second pass
                GraphicsDevice.SetRenderTarget(PostProcessShader.sceneRenderTarget);
                // Opaque blending overwrites the scene target with the desaturated copy.
                PostProcessShader.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                PostProcessShader.spriteBatch.Draw(renderTarget, viewport.Bounds, Color.White);
                PostProcessShader.spriteBatch.End();

                
            }
        }
    }
}
