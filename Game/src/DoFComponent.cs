using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


/// <summary>
/// Component for use of Depth of Field Shader.
/// </summary>
public class DoFComponent : DrawableGameComponent
{

    /// <summary>
    /// Default focus distance, focus range and effect scale.
    /// </summary>
    public const float DEFAULT_DISTANCE = 10.0f;
    public const float DEFAULT_RANGE = 10.0f;
    public const float DEFAULT_EFFECT_SCALE = 0.65f;

    /// <summary>
    /// LERP factor used to smoothly transition between DoF settings.
    /// </summary>
    private const float LERP_AMOUNT = 0.1f;


    // Shaders.
    private SpriteBatch m_SpriteBatch;
    private Effect m_DoFEffect;
    private Effect m_GaussianBlurEffect;

    /// <summary>
    /// Gaussian Blur Effect Parameters.
    /// </summary>
    private EffectParameter m_WeightsParameter;
    private EffectParameter m_OffsetsParameter;
    int m_SampleCount;
    private float[] m_SampleWeights;
    private Vector2[] m_SampleOffsets;

    // Textures used during the Gaussian Blur.
    private RenderTarget2D m_BlurredScene;
    private RenderTarget2D m_BlurredScene2;

    /// <summary>
    /// View position of focus.
    /// </summary>
    private float m_FocusDistance = DEFAULT_DISTANCE;
    private float m_FocusRange = DEFAULT_RANGE;
    private float m_EffectScale = DEFAULT_EFFECT_SCALE;
    /// <summary>
    /// View position of target focus.
    /// </summary>
    private float m_TargetFocusDistance = DEFAULT_DISTANCE;
    private float m_TargetFocusRange = DEFAULT_RANGE;
    private float m_TargetEffectScale = DEFAULT_EFFECT_SCALE;

    public bool m_DoEffect { get; set; }

    /// <summary>
    /// Only the targets are set here; Draw eases the live values toward them. While m_DoEffect is
    /// false, Draw returns early, so the easing pauses.
    /// </summary>
    public void SetDoFParameters(float focus_distance, float focus_range, float effect_scale)
    {
        m_TargetFocusDistance = focus_distance;
        m_TargetFocusRange = focus_range;
        m_TargetEffectScale = effect_scale;
    }



    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="game"></param>
    public DoFComponent(Game game)
        : base(game)
    {
        m_DoEffect = true;
    }


    /// <summary>
    /// Used for debugging and changing intermediate buffers.
    /// </summary>
    public enum IntermediateBuffer
    {
        BlurredHorizontally,
        BlurredBothWays,
        FinalResult
    }

    /// <summary>
    /// Buffer to show is default to the final composite image.
    /// </summary>
    private IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;

    /// <summary>
    /// Checks to see if we need a different intermediate buffer
    /// </summary>
    public IntermediateBuffer ShowBuffer
    {
        get { return showBuffer; }
        set { showBuffer = value; }
    }

    /// <summary>
    /// Reload Content
    /// </summary>
    public void ReloadContent()
    {
        // The old batch and blur targets are released before LoadContent makes new ones.
        m_SpriteBatch.Dispose();
        m_BlurredScene.Dispose();
        m_BlurredScene2.Dispose();
        LoadContent();
    }

    /// <summary>
    /// Loads content such as effects and textures used for Bloom and Blur.
    /// </summary>
    protected override void LoadContent()
    {
        m_SpriteBatch = new SpriteBatch(GraphicsDevice);
        m_DoFEffect = Game.Content.Load<Effect>("Shaders\\PostProcessDoF");
        m_GaussianBlurEffect = Game.Content.Load<Effect>("Shaders\\GaussianBlur");

        // Set up the Gaussian Blur.
        m_WeightsParameter = m_GaussianBlurEffect.Parameters["SampleWeights"];
        m_OffsetsParameter = m_GaussianBlurEffect.Parameters["SampleOffsets"];

        // The sample count is taken from the shader's SampleWeights array. SetBlurEffectParameters
        // writes up to index 2*(count/2), so the count must be odd: 15 fills indices 0 to 14,
        // while 16 would write index 16 and overrun the array.
        m_SampleCount = m_WeightsParameter.Elements.Count;

        m_SampleWeights = new float[m_SampleCount];
        m_SampleOffsets = new Vector2[m_SampleCount];

        CreateTextures();
    }


    /// <summary>
    /// Create necessary textures for Gaussian Blur.
    /// </summary>
    private void CreateTextures()
    {
        // Look up the resolution and format of our main back buffer.
        PresentationParameters pp = GraphicsManager.GetDevice().PresentationParameters;

        SurfaceFormat format = pp.BackBufferFormat;
        MultiSampleType Mst = pp.MultiSampleType;
        int MultiSampleQuality = pp.MultiSampleQuality;

        // The blur targets are half the back buffer size in each direction, e.g. 1280x720 gives
        // 640x360. This keeps the two blur passes cheap, and the DoF pass stretches the result
        // back to full screen.
        int width = pp.BackBufferWidth / 2;
        int height = pp.BackBufferHeight / 2;

        // Create two rendertargets for the Gaussian Blur.
        m_BlurredScene = new RenderTarget2D(GraphicsDevice, width, height, 1, format, Mst, MultiSampleQuality);
        m_BlurredScene2 = new RenderTarget2D(GraphicsDevice, width, height, 1, format, Mst, MultiSampleQuality);
    }


    /// <summary>
    /// Updates the component.
    /// </summary>
    /// <param name="gameTime"></param>
    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
    }

    /// <summary>
    /// Draws a DoF effect using the 'Gaussian Blur Shaders.'
    /// </summary>
    /// <param name="gameTime"></param>
    public override void Draw(GameTime gameTime)
    {

        if (!m_DoEffect)
        {
            return;
        }

        try
        {



            // Get viewport for creating the quad.
            Viewport viewport = GraphicsDevice.Viewport;

            // Set render target to null for depth.
            GraphicsDevice.DepthStencilBuffer = null;
            GraphicsDevice.SetRenderTarget(0, null);
            GraphicsDevice.SetRenderTarget(1, null);

            Texture2D originalTexture = GraphicsManager.GetColourRenderTarget().GetTexture();

            Texture2D depthTexture = GraphicsManager.GetDepthRenderTarget().GetTexture();



            // Pass 1: draw from colourRenderTarget into the first RenderTarget, blurred horizontally.
            SetBlurEffectParameters(1.0f / m_BlurredScene.Width, 0);
            DrawFullscreenQuad(originalTexture, m_BlurredScene, m_GaussianBlurEffect, IntermediateBuffer.BlurredHorizontally);

            // Pass 2: Vertically blur.
            SetBlurEffectParameters(0, 1.0f / m_BlurredScene2.Height);
            DrawFullscreenQuad(m_BlurredScene.GetTexture(), m_BlurredScene2, m_GaussianBlurEffect, IntermediateBuffer.BlurredBothWays);


            GraphicsManager.GetDevice().SetRenderTarget(0, null);
            Texture2D blurredTexture = m_BlurredScene2.GetTexture();



            // Pass 3: Depth of Field pass - reads from current buffer and annex blurred renderTarget.
            GraphicsManager.GetDevice().Clear(ClearOptions.Target, Color.DarkSlateBlue, 1.0f, 0);

            // This eases toward the targets by 10% of the remaining gap on each drawn frame, so
            // the speed depends on frame rate. For example, a distance of 10 with a target of 20
            // becomes 11, then 11.9, then 12.71.
            m_FocusDistance = MathHelper.Lerp(m_FocusDistance, m_TargetFocusDistance, LERP_AMOUNT);
            m_FocusRange = MathHelper.Lerp(m_FocusRange, m_TargetFocusRange, LERP_AMOUNT);
            m_EffectScale = MathHelper.Lerp(m_EffectScale, m_TargetEffectScale, LERP_AMOUNT);
            SetDoFShaderParameters(m_FocusDistance, m_FocusRange, GraphicsManager.GetNearClipDistance(), GraphicsManager.GetFarClipDistance());

            // SaveState restores the device state after this pass, unlike the blur passes, which
            // use None.
            m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);

            // The effect is begun after SpriteBatch.Begin in Immediate mode, so its pixel shader
            // replaces SpriteBatch's own shader for the draw below.
            m_DoFEffect.Begin();
            m_DoFEffect.CurrentTechnique.Passes[0].Begin();

            Rectangle r_descr = new Rectangle(0, 0, (int)(GraphicsManager.GetScreenWidthNoScaling()), (int)(GraphicsManager.GetScreenHeightNoScaling()));

            m_DoFEffect.Parameters["D1M"].SetValue(depthTexture);
            m_DoFEffect.Parameters["BlurScene"].SetValue(blurredTexture);

            m_SpriteBatch.Draw(originalTexture, r_descr, Color.White);

            m_SpriteBatch.End();

            m_DoFEffect.CurrentTechnique.Passes[0].End();
            m_DoFEffect.End();
        }
        catch (Exception e)
        {
            // Any failure in the pass is logged and the game exits, instead of rendering further
            // frames with the device half set up.
            TALDEVANLogger.Log(LogType.Error, "Caught DoF exception " + e.ToString());
            Miasma.MiasmaGame.s_Instance.ExitGame();
        }
    }


    /// <summary>
    /// Set the shader parameters for the Depth of Field pass.
    /// </summary>
    private void SetDoFShaderParameters(float focus_distance, float focus_range, float near_clip, float far_clip)
    {
        m_DoFEffect.Parameters["effect_scale"].SetValue(m_EffectScale);
        m_DoFEffect.Parameters["Distance"].SetValue(focus_distance);
        m_DoFEffect.Parameters["Range"].SetValue(focus_range);
        m_DoFEffect.Parameters["Near"].SetValue(near_clip);
        m_DoFEffect.Parameters["Far"].SetValue(far_clip);
    }


    /// <summary>
    /// Updates the weights and offsets parameters used for the blur.
    /// </summary>
    private void SetBlurEffectParameters(float dx, float dy)
    {
        // Look up the sample weight and offset effect parameters.
        // We will perform separate horizontal and vertical blur passes,
        // each of which uses 15 samples. The value for these samples depends
        // on the screen resolution, so we must recompute them if the level
        // of blur or the target rendertarget size has changed.

        // The first sample always has a zero offset.
        m_SampleWeights[0] = ComputeGaussian(0);
        m_SampleOffsets[0] = new Vector2(0);

        // Maintain a sum of all the weighting values.
        float totalWeights = m_SampleWeights[0];

        // Add pairs of additional sample taps, positioned
        // along a line in both directions from the center.
        for (int i = 0; i < m_SampleCount / 2; i++)
        {
            // Store weights for the positive and negative taps.
            float weight = ComputeGaussian(i + 1);

            // Odd slots hold the positive tap and even slots the negative tap, and both taps share
            // one weight.
            m_SampleWeights[i * 2 + 1] = weight;
            m_SampleWeights[i * 2 + 2] = weight;

            totalWeights += weight * 2;

            // To get the maximum amount of blurring from a limited number of
            // pixel shader samples, we take advantage of the bilinear filtering
            // hardware inside the texture fetch unit. If we position our texture
            // coordinates exactly halfway between two texels, the filtering unit
            // will average them for us, giving two samples for the price of one.
            // This allows us to step in units of two texels per sample, rather
            // than just one at a time. The 1.5 offset kicks things off by
            // positioning us nicely in between two texels.
            float sampleOffset = i * 2 + 1.5f;

            Vector2 delta = new Vector2(dx, dy) * sampleOffset;

            // Store texture coordinate offsets for the positive and negative taps.
            m_SampleOffsets[i * 2 + 1] = delta;
            m_SampleOffsets[i * 2 + 2] = -delta;
        }

        // Normalize the list of sample weightings, so they will always sum to one.
        for (int i = 0; i < m_SampleWeights.Length; i++)
        {
            m_SampleWeights[i] /= totalWeights;
        }

        // Tell the effect about our new weighting and offset values.
        m_WeightsParameter.SetValue(m_SampleWeights);
        m_OffsetsParameter.SetValue(m_SampleOffsets);
    }

    /// <summary>
    /// Here the final drawing happens.
    /// A quad is used to cover the whole visible area so every pixel can be passed through the effect file.
    /// </summary>
    void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect,
                                IntermediateBuffer currentBuffer)
    {

        GraphicsDevice.SetRenderTarget(0, renderTarget);
        DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, currentBuffer);

        // Switching back to the back buffer resolves the target, so its GetTexture holds this
        // pass's output for the next pass.
        GraphicsDevice.SetRenderTarget(0, null);//back buffer
    }


    void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect,
                                IntermediateBuffer currentBuffer)
    {
        m_SpriteBatch.Begin(SpriteBlendMode.None, 
            SpriteSortMode.Immediate,
            SaveStateMode.None);

        // Start the Effect.
        if (showBuffer >= currentBuffer)
        {
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
        }

        // Draw.
        m_SpriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);

        m_SpriteBatch.End();

        // End the Effect.
        if (showBuffer >= currentBuffer)
        {
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
    }


    /// <summary>
    /// Computes sample weightings used for the blur.
    /// </summary>
    float ComputeGaussian(float n)
    {
        // The weights are normalized afterwards, so the leading factor cancels out and only
        // exp(-n*n/32) shapes the curve. For example, n = 4 weighs about 0.61 of the centre tap,
        // and n = 8 about 0.14.
        float theta = 4;

        return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                       Math.Exp(-(n * n) / (2 * theta * theta)));
    }


}
