using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    /// <summary>
    /// Custom drawable component for presenting our bloom effects
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        // Bloom-related effect files
        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;

        // Render targets for our post-processing effect
        public RenderTarget2D sceneRenderTarget;
        public RenderTarget2D renderTarget1;
        public RenderTarget2D renderTarget2;

        // Final target for compositing bloom to
        public RenderTarget2D finalTarget;
        
        // temp arrays to handle tweaks
        float[] sampleWeights;
        Vector2[] sampleOffsets;
        /// <summary>
        /// -1 forces the arrays to be allocated on the first blur setup.
        /// </summary>
        int previousSampleCount = -1;

        /// <summary>
        /// Enumerator to outline different post processed buffers
        /// that we can output to the screen
        /// </summary>
        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }

        public BloomComponent(Game game)
            : base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
        }

        /// <summary>
        /// Load all required assets
        /// </summary>
        protected override void LoadContent()
        {
            bloomExtractEffect = Game.Content.Load<Effect>("Shaders/BloomExtract");
            bloomCombineEffect = Game.Content.Load<Effect>("Shaders/BloomCombine");
            gaussianBlurEffect = Game.Content.Load<Effect>("Shaders/GaussianBlur");

            // Create two full size buffers, then two at half size
            PresentationParameters pp = GraphicsDevice.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            SurfaceFormat format = pp.BackBufferFormat;

            // Only the scene target takes the back buffer's depth and multisample settings, since
            // the scene itself is drawn into it.
            sceneRenderTarget   = new RenderTarget2D(GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            finalTarget         = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);

            // Half size buffers
            width /= 2;
            height /= 2;

            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);
        }

        /// <summary>
        /// Unload all loaded content
        /// </summary>
        protected override void UnloadContent()
        {
            if (sceneRenderTarget != null)
                sceneRenderTarget.Dispose();

            if (finalTarget != null)
                finalTarget.Dispose();

            if (renderTarget1 != null)
                renderTarget1.Dispose();

            if (renderTarget2 != null)
                renderTarget2.Dispose();
        }

        /// <summary>
        /// Helper method to draw a texture into the given render target
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect, IntermediateBuffer currentBuffer)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, currentBuffer);
        }

        /// <summary>
        /// Helper method to draw an overlay to the screen on a per-pixel basis.
        /// This is used heavily by the bloom filter to want to connect one texture
        /// to another when down/upsampling.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect, IntermediateBuffer currentBuffer)
        {
            // Check if we will allow it to be drawn
            if (showBuffer < currentBuffer)
                effect = null;

            // The game must be RotorGame.RotorGame. With any other Game, engine is null and the
            // next line throws.
            RotorGame.RotorGame engine = Game as RotorGame.RotorGame;

            SpriteBatch spriteBatch = engine.SpriteBatch;

            // Immediate mode is used so the custom effect is active for this single draw, and
            // Opaque overwrites the target.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Determine class variables for our blur phase
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // The tap count comes from the shader's array length. The arrays are reallocated only
            // when that count changes.
            int sampleCount = weightsParameter.Elements.Count;

            if (sampleCount != previousSampleCount)
            {
                previousSampleCount = sampleCount;

                sampleWeights = new float[sampleCount];

                sampleOffsets = new Vector2[sampleCount];
            }

            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];

            // One centre tap plus mirrored pairs, so an odd count such as 15 fills indices 0..14.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // Offsets of 1.5, 3.5, ... texels fall between two texels, so linear filtering
                // blends two texels per tap.
                float sampleOffset = i * 2 + 1.5f;

                Vector2 deltaOffset = new Vector2(dx, dy) * sampleOffset;

                sampleOffsets[i * 2 + 1] = deltaOffset;
                sampleOffsets[i * 2 + 2] = -deltaOffset;
            }

            // Weights are scaled to sum to 1 so the blur keeps overall brightness.
            for (int i = 0; i < sampleWeights.Length; i++)
                sampleWeights[i] /= totalWeights;

            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Computes a 1D Gaussian distribution for use in our blur effect
        /// </summary>
        float ComputeGaussian(float n)
        {
            float theta = Settings.BlurAmount;

            // The leading factor is the same for every tap and cancels in the normalisation, so
            // only the exp term shapes the blur. With theta 4 and n = 2 it is exp(-0.125) ≈ 0.88.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        /// <summary>
        /// Localised settings instance for bloom filter temp data
        /// </summary>
        BloomSettings settings = BloomSettings.PresetSettings[0];

        /// <summary>
        /// Exposed editable bloom settings instance for use with an editing UI
        /// </summary>
        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Localised display buffer parameter used to check what intermediate buffer
        /// will be drawn to the screen for debugging purposes
        /// </summary>
        IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;

        /// <summary>
        /// Exposed display buffer parameter used to run through different intermediate
        /// buffers easily within an editing UI
        /// </summary>
        public IntermediateBuffer ShowBuffer
        {
            get { return showBuffer; }
            set { showBuffer = value; }
        }

        /// <summary>
        /// Start the draw process
        /// </summary>
        public void BeginDraw()
        {
            // The scene is captured only while Visible. End then reads whatever sceneRenderTarget
            // last held.
            if (Visible)
            {
                GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
        }

        /// <summary>
        /// Run the bloom passes and composite the result into the final target
        /// </summary>
        public void End()
        {
            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.    
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);

            DrawFullscreenQuad(sceneRenderTarget, renderTarget1, bloomExtractEffect, IntermediateBuffer.PreBloom);

            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to blur horizontally.
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);

            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect, IntermediateBuffer.BlurredHorizontally);

            // Pass 3: draw from rendertarget 2 back into rendertarget 1,
            // using a shader to blur vertically.
            SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);

            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect, IntermediateBuffer.BlurredBothWays);

            // Pass 4: draw both rendertarget 1 and the original scene
            // image into the final target, using a shader that
            // combines them to produce the final bloomed result.
            GraphicsDevice.SetRenderTarget(finalTarget);

            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

            // The combine shader reads the blurred bloom from slot 0 (drawn by SpriteBatch) and
            // the unblurred scene from this slot.
            GraphicsDevice.Textures[1] = sceneRenderTarget;
            // Applying the pass resets each declared sampler, so the effect is handed it too.
            parameters["BaseSampler"].SetValue(sceneRenderTarget);

            Viewport viewport = GraphicsDevice.Viewport;

            // The viewport now matches finalTarget, since setting a render target resets it, so
            // this fills the full-size target.
            DrawFullscreenQuad(renderTarget1, viewport.Width, viewport.Height, bloomCombineEffect, IntermediateBuffer.FinalResult);
            // Returns to the back buffer. The composited image stays in finalTarget for the caller
            // to draw.
            GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Nothing is drawn here; the work happens when the owner calls BeginDraw and End.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
    }
}
