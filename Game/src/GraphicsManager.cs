using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SwampLib;
using ParticleSystemTest;

public class GraphicsManager
{
    private const int SHADOW_MAP_SIZE = 1600;
    private const SurfaceFormat SHADOW_MAP_FORMAT = SurfaceFormat.Single;
    private const DepthFormat SHADOW_MAP_DEPTH_FORMAT = DepthFormat.Depth24;

    // Desired window size.  We use a 16:9 ratio because HDTVs are all that
    // modern gamers have.  If we were making a PC game, we would use 4:3
    // because monitors are still square.  This is why you see black bars
    // around the PC version of some multi-platform games.
    private static int bb_width = 1280;
    private static int bb_height = 720;

    // Our expected windows size
    private const int MIN_SCALING_WIDTH = 1280;
    private const int MIN_SCALING_HEIGHT = 720;

    // Multisampling is for pure eye-candy--it has little purpose except when
    // rendering 3D models.  We don't have 3D models in most of our games, so
    // this is disabled typically.
    private static GraphicsDeviceManager s_GraphicsDeviceManager = null;
    private static ContentManager s_ContentManager = null;
    private const bool DO_MULTISAMPLING = false;

    // Render targets.  We effectively generate some textures from drawing
    // the world, then use those textures to do post-processing.
    private const float SUPERSAMPLING_MULTIPLIER = 1.125f;
    private static int render_width = (int)(bb_width * SUPERSAMPLING_MULTIPLIER);
    private static int render_height = (int)(bb_height * SUPERSAMPLING_MULTIPLIER);
    private static SurfaceFormat COLOUR_TEXTURE_FORMAT = SurfaceFormat.Color; // This needs to be the same as the back buffer format.
    private static SurfaceFormat DEPTH_TEXTURE_FORMAT = SurfaceFormat.Rgba1010102; // Depth is stored in integer channels, which gives less
                                                                                   // precision than floats and needs bit shifting to pack
                                                                                   // the depth and normals together.
    private static SurfaceFormat ALTERNATIVE_DEPTH_TEXTURE_FORMAT = SurfaceFormat.Color; // We have to use Color texture format for the Xbox 360.
    private const DepthFormat RENDER_DEPTH_FORMAT = DepthFormat.Depth24;
    private static RenderTarget2D s_ColourRenderTarget;
    private static RenderTarget2D s_DepthRenderTarget;
    private static DepthStencilBuffer s_DepthStencilBuffer;

    // Create a render target into which we render shadow maps.
    private static RenderTarget2D s_ShadowMapTarget;
    private static DepthStencilBuffer s_ShadowDepthStencilBuffer;
    private static Texture2D s_ShadowMapTexture;

    // Debug rendering with a sprite batch so we can see the render target contents.
    static private SpriteBatch s_SpriteBatch;

    // Graphics components to tie into the screen processing scheme.
    private static LensFlareComponent s_LensFlare;

    // Graphics effect for full screen post processing.
    private static BloomComponent s_Bloom;
    private static DoFComponent s_DoF;
    private static DownsampleComponent s_DownsampleComponent;
    
    // Refresh rate, fullscreen, etc.
    private static int s_CurrentRefreshRate = 60;
    
    // Particle System
    public static ParticleSystem s_ExplosionParticles;
    public static ParticleSystem s_BigExplosionParticles;
    public static ParticleSystem s_ExplosionSmokeParticles;
    public static ParticleSystem s_BigExplosionSmokeParticles;
    public static ParticleSystem s_SparkParticles;
    public static ParticleSystem s_ProjectileTrailParticles;
    public static ParticleSystem s_SmokePlumeParticles;
    public static ParticleSystem s_FireParticles;
    public static ParticleSystem s_BloodSplurtParticles;
    public static ParticleSystem s_PowerupParticles;
    
    // Debugging and drawing current devices settings
    static private Pool<TrackingMeshStats> s_MeshStatsPool;
    static private TALDEVANString s_GrandTotalString;
    static private TALDEVANString s_ShadowTotalString;
    static private TALDEVANString s_ColourTotalString;

    public static DebugBool s_DrawRenderTargets = new DebugBool("Graphics/DrawRenderTargets", false);
    public static DebugBool s_PrintMeshStats = new DebugBool("Graphics/PrintMeshStats", false);

    private GraphicsManager(Game game)
    {
    }

    public static void Create(Game game)
    {
        s_GraphicsDeviceManager = new GraphicsDeviceManager(game);
        s_GraphicsDeviceManager.PreferredBackBufferFormat = COLOUR_TEXTURE_FORMAT;
        s_GraphicsDeviceManager.PreferredBackBufferWidth = bb_width;
        s_GraphicsDeviceManager.PreferredBackBufferHeight = bb_height;
        s_GraphicsDeviceManager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8Single;
        s_GraphicsDeviceManager.PreferMultiSampling = DO_MULTISAMPLING;
        s_GraphicsDeviceManager.IsFullScreen = Settings.s_CurrentSettings.m_Fullscreen;

        // Lock to the refresh rate.
        s_GraphicsDeviceManager.SynchronizeWithVerticalRetrace = true;

        s_ExplosionParticles = new ExplosionParticleSystem(game, game.Content);
        s_BigExplosionParticles = new BigExplosionParticleSystem(game, game.Content);
        s_ExplosionSmokeParticles = new ExplosionSmokeParticleSystem(game, game.Content);
        s_BigExplosionSmokeParticles = new BigExplosionSmokeParticleSystem(game, game.Content);
        s_SparkParticles = new SparkParticleSystem(game, game.Content);
        s_ProjectileTrailParticles = new ProjectileTrailParticleSystem(game, game.Content);
        s_SmokePlumeParticles = new SmokePlumeParticleSystem(game, game.Content);
        s_FireParticles = new FireParticleSystem(game, game.Content);
        s_BloodSplurtParticles = new BloodSplurtParticleSystem(game, game.Content);
        s_PowerupParticles = new PowerupParticleSystem(game, game.Content);

        s_SmokePlumeParticles.DrawOrder = 100;
        s_ExplosionSmokeParticles.DrawOrder = 101;
        s_BigExplosionSmokeParticles.DrawOrder = 102;
        s_SparkParticles.DrawOrder = 103;
        s_ProjectileTrailParticles.DrawOrder = 104;
        s_ExplosionParticles.DrawOrder = 105;
        s_BigExplosionParticles.DrawOrder = 106;
        s_FireParticles.DrawOrder = 107;
        s_BloodSplurtParticles.DrawOrder = 108;
        s_PowerupParticles.DrawOrder = 109;

        game.Components.Add(s_ExplosionParticles);
        game.Components.Add(s_BigExplosionParticles);
        game.Components.Add(s_ExplosionSmokeParticles);
        game.Components.Add(s_BigExplosionSmokeParticles);
        game.Components.Add(s_SparkParticles);
        game.Components.Add(s_ProjectileTrailParticles);
        game.Components.Add(s_SmokePlumeParticles);
        game.Components.Add(s_FireParticles);
        game.Components.Add(s_BloodSplurtParticles);
        game.Components.Add(s_PowerupParticles);

        // Create our post processing components.
        s_LensFlare = new LensFlareComponent(game);
        s_LensFlare.DrawOrder = 200; // After all 3D is rendered.
        game.Components.Add(s_LensFlare);

        s_DownsampleComponent = new DownsampleComponent(game);
        s_DownsampleComponent.DrawOrder = 300; // After lens flares
        game.Components.Add(s_DownsampleComponent);
        s_DownsampleComponent.m_DoEffect = false; // Explicitly turn off scaling popping on startup.
        
        s_DoF = new DoFComponent(game);
        s_DoF.DrawOrder = 400; // After downsampling
        game.Components.Add(s_DoF);

        s_Bloom = new BloomComponent(game);
        s_Bloom.DrawOrder = 500; // After DoF
        game.Components.Add(s_Bloom);

        s_MeshStatsPool = new Pool<TrackingMeshStats>(200);
        s_GrandTotalString = new TALDEVANString();
        s_ShadowTotalString = new TALDEVANString();
        s_ColourTotalString = new TALDEVANString();
    }

#if !XBOX360 // Debugging stuff
    static void GetPerfhudAdapter(object sender, PreparingDeviceSettingsEventArgs e)
    {
        foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
        {
            if (adapter.Description.Contains("PerfHUD"))
            {
                e.GraphicsDeviceInformation.Adapter = adapter;
                e.GraphicsDeviceInformation.DeviceType = Microsoft.Xna.Framework.Graphics.DeviceType.Reference;
                break;
            }
        }
    }
#endif // End debugging stuff

    public static void ReloadAllMeshes()
    {
        List<Mesh> meshes = new List<Mesh>();

        meshes.AddRange(Mesh.s_Meshes);

        foreach (Mesh mesh in meshes)
        {
            mesh.Reload(s_ContentManager);
        }
    }

    public static void SetContentManager(ContentManager content_manager)
    {
        s_ContentManager = content_manager;
    }

    public static void Init()
    {
        // Recalculate the current settings (may have changed due to resolution switch).
        PresentationParameters pp = GetDevice().PresentationParameters;

        TALDEVANLogger.Log(LogType.Info, "GraphicsManager Init, render_width=" + render_width + ", render_height=" + render_height +
            ", bb_width=" + bb_width + ", bb_height=" + bb_height +
            ", fullscreen=" + s_GraphicsDeviceManager.IsFullScreen);
        TALDEVANLogger.Log(LogType.Info, "Backbuffer format=" + pp.BackBufferFormat);
        TALDEVANLogger.Log(LogType.Info, "Colour format=" + COLOUR_TEXTURE_FORMAT);
        TALDEVANLogger.Log(LogType.Info, "Render DepthStencil format=" + RENDER_DEPTH_FORMAT);
        TALDEVANLogger.Log(LogType.Info, "Depth Texture format=" + DEPTH_TEXTURE_FORMAT);
        TALDEVANLogger.Log(LogType.Info, "MultiSampleType=" + pp.MultiSampleType + ", MultiSampleQuality=" + pp.MultiSampleQuality);
        TALDEVANLogger.Log(LogType.Info, "ShadowMapFormat=" + SHADOW_MAP_FORMAT);
        TALDEVANLogger.Log(LogType.Info, "ShadowMapDepthFormat=" + SHADOW_MAP_DEPTH_FORMAT);

        // Set these globals now.
        bb_width = pp.BackBufferWidth;
        bb_height = pp.BackBufferHeight;
        render_width = (int)(bb_width * SUPERSAMPLING_MULTIPLIER);
        render_height = (int)(bb_height * SUPERSAMPLING_MULTIPLIER);

        // Check for multisampling.
        MultiSampleType msType = pp.MultiSampleType;
        int msQuality = pp.MultiSampleQuality;

        // Release what an earlier Init made before making it anew.
        if (s_SpriteBatch != null)
        {
            s_DepthStencilBuffer.Dispose();
            s_ColourRenderTarget.Dispose();
            s_DepthRenderTarget.Dispose();
            s_ShadowMapTarget.Dispose();
            s_ShadowDepthStencilBuffer.Dispose();
            s_SpriteBatch.Dispose();
        }

        // Create the depth and stencil.
        TALDEVANLogger.Log(LogType.Info, "Creating depth and stencil buffer");
        s_DepthStencilBuffer = new DepthStencilBuffer(GetDevice(), render_width, render_height, RENDER_DEPTH_FORMAT, msType, msQuality);

        // Render Targets
        TALDEVANLogger.Log(LogType.Info, "Creating render targets");
        s_ColourRenderTarget = new RenderTarget2D(GetDevice(), render_width, render_height, 1, COLOUR_TEXTURE_FORMAT, msType, msQuality);
        s_DepthRenderTarget = new RenderTarget2D(GetDevice(), render_width, render_height, 1, DEPTH_TEXTURE_FORMAT, msType, msQuality);

        // Shadow map render target and depth-stencil.
        TALDEVANLogger.Log(LogType.Info, "Creating shadow map render target and depth-stencil buffer");
        s_ShadowMapTarget = new RenderTarget2D(GetDevice(), SHADOW_MAP_SIZE, SHADOW_MAP_SIZE, 1, SHADOW_MAP_FORMAT);
        s_ShadowDepthStencilBuffer = new DepthStencilBuffer(GetDevice(), SHADOW_MAP_SIZE, SHADOW_MAP_SIZE, SHADOW_MAP_DEPTH_FORMAT);

        s_SpriteBatch = new SpriteBatch(GetDevice());

        s_CurrentRefreshRate = pp.FullScreenRefreshRateInHz;
        TALDEVANLogger.Log(LogType.Info, "GraphicsManager Init complete, new refresh rate = " + s_CurrentRefreshRate);
    }

    public static void Update()
    {
        Camera cam = CameraManager.GetCurrentCamera();

        // Turn all the post effects off, for light sensitive player response (seizures, migraines, etc).
        if (InputManager.WasActionJustPressed(InputManager.eAction.ToggleEffects))
        {
            s_DownsampleComponent.m_DoEffect = !s_DownsampleComponent.m_DoEffect;
            s_Bloom.m_DoEffect = !s_Bloom.m_DoEffect;
            s_DoF.m_DoEffect = !s_DoF.m_DoEffect;
        }

        s_ExplosionParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_BigExplosionParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_ExplosionSmokeParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_BigExplosionSmokeParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_SparkParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_ProjectileTrailParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_SmokePlumeParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_FireParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_BloodSplurtParticles.SetCamera(cam.GetView(), cam.GetProjection());
        s_PowerupParticles.SetCamera(cam.GetView(), cam.GetProjection());
    }

    // Convert a position in render target space to back buffer space.
    public static Vector2 ConvertViewportToBackbufferPos(Vector2 vp_pos)
    {
        return new Vector2(vp_pos.X * bb_width / render_width,
                           vp_pos.Y * bb_height / render_height);
    }

    // Convert a position in backbuffer space to render target space.
    public static Vector2 ConvertBackbufferToViewportPos(Vector2 bb_pos)
    {
        return new Vector2(bb_pos.X * render_width / bb_width,
                           bb_pos.Y * render_height / bb_height);
    }

    // Get (x,y) or specifically the dimensions of the screen (w,h)
    public static Vector2 GetScreenSize()
    {
        return new Vector2(GetScreenWidth(), GetScreenHeight());
    }
    public static Vector2 GetScreenSizeNoScaling()
    {
        return new Vector2(GetScreenWidthNoScaling(), GetScreenHeightNoScaling());
    }

    public static float GetScreenWidth()
    {
        return bb_width;
    }

    // Unscaled screen width
    public static float GetScreenWidthNoScaling()
    {
        return bb_width;
    }

    public static float GetScreenHeight()
    {
        return bb_height;
    }

    // Unscaled screen height
    public static float GetScreenHeightNoScaling()
    {
        return bb_height;
    }

    public static float GetAspectRatio()
    {
        return (float)bb_width / (float)bb_height;
    }

    public static Vector2 GetScreen2DScaling()
    {
        Vector2 vec = new Vector2(1.0f, 1.0f);

        // if the window size is smaller than our expected window size, multipliy
        // by how far away we are.
        if (bb_width < MIN_SCALING_WIDTH)
        {
            vec.X = (float)bb_width / (float)MIN_SCALING_WIDTH;
        }

        if (bb_height < MIN_SCALING_HEIGHT)
        {
            vec.Y = (float)bb_height / (float)MIN_SCALING_HEIGHT;
        }

        return vec;
    }

    public static string GetFullscreenString()
    {
        if (s_GraphicsDeviceManager.IsFullScreen == true) { return "On"; }
        else { return "Off"; }
    }

    public static string GetResolutionString()
    {
        TALDEVANString s = Text.GetNewString();
        s.Format(bb_width, "x", bb_height);
        return s.GetString();
    }

    public static Rectangle GetSafeArea()
    {
        float w = GraphicsManager.GetScreenWidth();
        float h = GraphicsManager.GetScreenHeight();

        Rectangle safe_area = new Rectangle((int)(w * 0.05f), (int)(h * 0.05f), (int)(w * 0.9f), (int)(h * 0.9f));

        return safe_area;
    }

    public static GraphicsDeviceManager GetManager()
    {
        return s_GraphicsDeviceManager;
    }

    public static GraphicsDevice GetDevice()
    {
        return s_GraphicsDeviceManager.GraphicsDevice;
    }

    public static RenderTarget2D GetColourRenderTarget()
    {
        return s_ColourRenderTarget;
    }

    public static RenderTarget2D GetDepthRenderTarget()
    {
        return s_DepthRenderTarget;
    }

    public static Texture2D GetShadowMapTexture()
    {
        return s_ShadowMapTexture;
    }

    public static float GetNearClipDistance()
    {
        return 0.1f;
    }

    public static float GetFarClipDistance()
    {
        return 1000.0f;
    }

    public static DoFComponent GetDoFComponent()
    {
        return s_DoF;
    }

    public static BloomComponent GetBloomComponent()
    {
        return s_Bloom;
    }

    public static LensFlareComponent GetLensFlareComponent()
    {
        return s_LensFlare;
    }

    // Main Frame Drawing Control

    // There are 3 things we do per frame.  
    // 1 (optional) render shadow maps.  
    // 2 render color (material diffuse color, ignores lights) and depth (z distance from the camera per pixel)
    // 3 a LOT of post processing work based on colour and depth, outputs a final texture as a render product (we could
    //   also render straight to the backbuffer for simlpe games).

    public static void StartFrame()
    {
        // forgetting to set the render target back to null really trips you up. XNA will automatically set
        // the render target back to the primary backbuffer in between gameplay and debug rendering, and our debug
        // will take the place of our game rendering.
        s_GraphicsDeviceManager.GraphicsDevice.DepthStencilBuffer = null;
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(0, null);
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(1, null);

        // Depth test on for rendering collision debug, settings will get set again
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
    }

    public static void EndFrame()
    {
    }

    public static void StartShadows()
    {
        // We render shadows into a texture.
        s_GraphicsDeviceManager.GraphicsDevice.DepthStencilBuffer = s_ShadowDepthStencilBuffer;
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(0, s_ShadowMapTarget);
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(1, null);
        s_GraphicsDeviceManager.GraphicsDevice.Clear(Color.White); // This will force the stencil buffer to be zero everywhere
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.AlphaBlendEnable = false;

        // We disable all fringe shadow effects-we're just rendering a shadow map.
        EffectManager.SetupForShadows();
    }

    public static void EndShadows()
    {
        // Turn off the shadow render target; we will now have a texture of the shadows from the camera's view.
        s_GraphicsDeviceManager.GraphicsDevice.DepthStencilBuffer = null;
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(0, null);
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(1, null);

        // Get the shadow map texture.
        s_ShadowMapTexture = s_ShadowMapTarget.GetTexture();
    }

    public static void StartColourAndDepth()
    {
        // We render colour and depth to textures.
        s_GraphicsDeviceManager.GraphicsDevice.DepthStencilBuffer = s_DepthStencilBuffer;
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(0, s_ColourRenderTarget);
        s_GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(1, s_DepthRenderTarget);
        s_GraphicsDeviceManager.GraphicsDevice.Clear(Color.TransparentBlack);

        s_GraphicsDeviceManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.AlphaBlendEnable = true;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
        s_GraphicsDeviceManager.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        // Start rendering our 3D objects.  The first object drawn will clear the color and depth buffers.
        EffectManager.SetupForColour();
    }

    public static void EndColourAndDepth()
    {
        PrintMeshStats();
    }

    public static void TrackMeshStats(string model_name, int num_primitives, TrackingMeshStats.Pass pass)
    {
        TrackingMeshStats stat = s_MeshStatsPool.Get().Item;

        stat.Set(model_name, num_primitives, pass);
    }

    public static void PrintMeshStats()
    {
        if (s_PrintMeshStats)
        {
            int shadow_tris = 0;
            int colour_tris = 0;

            foreach (Pool<TrackingMeshStats>.Node node in s_MeshStatsPool.ActiveNodes)
            {
                if (node.Item.m_Pass == TrackingMeshStats.Pass.Shadow)
                {
                    shadow_tris += node.Item.m_NumPrimitives; 
                }
                else if (node.Item.m_Pass == TrackingMeshStats.Pass.OpaqueAndTransparent)
                {
                    colour_tris += node.Item.m_NumPrimitives;
                }
            }

            s_GrandTotalString.Format("GTotal: ", shadow_tris + colour_tris);
            s_ShadowTotalString.Format("Shadow: ", shadow_tris);
            s_ColourTotalString.Format("Colour: ", colour_tris);

            float x = 400.0f;
            float y;

            {
                y = 100.0f;

                Text.AddText(s_GrandTotalString, x, y, Text.FontType.DEBUG, Color.BlanchedAlmond);
                y += 20;
                Text.AddText(s_ShadowTotalString, x, y, Text.FontType.DEBUG, Color.BlanchedAlmond);
                y += 20;
                Text.AddText(s_ColourTotalString, x, y, Text.FontType.DEBUG, Color.BlanchedAlmond);
                y += 20;

                foreach (Pool<TrackingMeshStats>.Node node in s_MeshStatsPool.ActiveNodes)
                {
                    Color c = Color.White;

                    if (node.Item.m_Pass == TrackingMeshStats.Pass.Shadow)
                    {
                        c = Color.Green;
                    }

                    Text.AddText(node.Item.m_ModelAndPrims, x, y, Text.FontType.DEBUG, c);

                    y += 20;

                    // Reset for when it goes off screen.
                    if (y > 700)
                    {
                        x += 400;
                        y = 100;
                    }
                }
            }
        }

        s_MeshStatsPool.Clear();
    }

    public static SpriteBatch GetSpriteBatch()
    {
        return s_SpriteBatch;
    }

    public static void DebugDrawMapsToScreen()
    {
        if (s_DrawRenderTargets)
        {
            s_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            s_SpriteBatch.Draw(s_ColourRenderTarget.GetTexture(), new Rectangle(0, 0, 256, 256), Color.White);
            s_SpriteBatch.Draw(s_DepthRenderTarget.GetTexture(), new Rectangle(256, 0, 256, 256), Color.White);
            s_SpriteBatch.Draw(s_ShadowMapTexture, new Rectangle(512, 0, 256, 256), Color.White);
            s_SpriteBatch.End();
        }
    }
}
