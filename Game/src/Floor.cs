/*
 * Draws a single large textured ground quad and answers questions about where it lies. Init must
 * run before Draw or SetGroundBlend, because it stores the content manager and loads the effect,
 * textures and vertex declaration that those methods use. Init also builds the quad's vertices and
 * indices once. Each Draw then pushes camera, lighting, shadow-map and debug-menu values into the
 * floor effect and renders the same two triangles. GetPlane and GetExtents describe that same
 * surface: the y = 0 plane, 400 units square and centred on the origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


public class Floor
{
    /// <summary>
    /// The enum values index the three texture arrays, so the member count has to match
    /// NUM_GROUND_TYPES (3).
    /// </summary>
    private enum EGroundTypes
    {
        Clay = 0,
        Concrete,
        Road,
    }


    private static ContentManager s_ContentManager = null;
    /// <summary>
    /// FLOOR_SIZE sets both the world size and the texture-coordinate range. The quad spans -200 to
    /// 200 on X and Z, and its UVs run from 0 to 400, so each texture repeats once per world unit.
    /// </summary>
    private const float FLOOR_SIZE = 400.0f;
    private const float HALF_FLOOR_SIZE = FLOOR_SIZE / 2.0f;

    private static int NUM_GROUND_TYPES = 3;
    /// <summary>
    /// Static initializers run in textual order, so NUM_GROUND_TYPES is already 3 when these arrays
    /// are sized.
    /// </summary>
    private static Texture2D[] m_Textures = new Texture2D[NUM_GROUND_TYPES];
    private static Texture2D[] m_Normals = new Texture2D[NUM_GROUND_TYPES];
    private static Texture2D[] m_Specular = new Texture2D[NUM_GROUND_TYPES];

    // Debug
    private static DebugBool ENABLE_FLOOR_LIGHTING = new DebugBool("Floor/Lighting", true);
    private static DebugBool ENABLE_FLOOR_NORMAL_MAP = new DebugBool("Floor/NormalMap", true);
    /// <summary>
    /// GROUND_TYPE picks the primary diffuse map and also the normal and specular maps, while
    /// GROUND_TYPE_2 and GROUND_TYPE_3 only supply the extra diffuse textures passed as Texture2
    /// and Texture3.
    /// </summary>
    private static DebugEnum<EGroundTypes> GROUND_TYPE = new DebugEnum<EGroundTypes>("Floor/Ground", EGroundTypes.Concrete);
    private static DebugEnum<EGroundTypes> GROUND_TYPE_2 = new DebugEnum<EGroundTypes>("Floor/Ground2", EGroundTypes.Clay);
    private static DebugEnum<EGroundTypes> GROUND_TYPE_3 = new DebugEnum<EGroundTypes>("Floor/Ground3", EGroundTypes.Road);
    public static bool Visible { get; set; }


    // Textures.
    private static Texture2D m_BlendMap;
    /// <summary>
    /// FillVertices fills these buffers once during Init, and every Draw reuses them.
    /// </summary>
    private static VertexPositionNormalTexture[] m_Vertices = new VertexPositionNormalTexture[4];
    private static int[] m_Indices = new int[6];

    private static VertexDeclaration m_QuadVertexDecl;

    // Shaders.
    private static Effect m_FloorEffect;

    /// <summary>
    /// FillVertices runs first so the quad exists before any draw. Visible is set to true here, so
    /// the floor shows by default after initialisation.
    /// </summary>
    public static void Init(ContentManager content_manager)
    {
        s_ContentManager = content_manager;
        FillVertices();
        AddGroundType(content_manager, EGroundTypes.Clay, "Textures//clay_01");
        AddGroundType(content_manager, EGroundTypes.Concrete, "Textures//concrete_01");
        AddGroundType(content_manager, EGroundTypes.Road, "Textures//road1");
        m_BlendMap = content_manager.Load<Texture2D>("Textures//GroundBlendClay");
        m_QuadVertexDecl = new VertexDeclaration(GraphicsManager.GetDevice(), VertexPositionNormalTexture.VertexElements);
        Visible = true;
        m_FloorEffect = content_manager.Load<Effect>("Shaders//Floor");
    }

    /// <summary>
    /// This replaces the blend map loaded in Init. It needs Init to have stored s_ContentManager,
    /// and the given name is prefixed with "Textures//".
    /// </summary>
    public static void SetGroundBlend(string texture_name)
    {
        m_BlendMap = s_ContentManager.Load<Texture2D>("Textures//" + texture_name);
    }


    /// <summary>
    /// This debug value is clamped to the range 0 to 1 with a step of 0.00001 and is sent to the
    /// shader as DepthBias on every Draw.
    /// </summary>
    private static DebugFloat FLOOR_SHADOW_DEPTH_BIAS = new DebugFloat("Floor/ShadowDepthBias", 0.0f, 0.0f, 1.0f, 0.00001f);

    /// <summary>
    /// Each ground type loads three textures from one base name, so "Textures//clay_01" reads
    /// "Textures//clay_01_dif", "Textures//clay_01_nm" and "Textures//clay_01_spec".
    /// </summary>
    private static void AddGroundType(ContentManager content_manager, EGroundTypes gtype, string name)
    {
        m_Textures[(int)gtype] = content_manager.Load<Texture2D>(name + "_dif");
        m_Normals[(int)gtype] = content_manager.Load<Texture2D>(name + "_nm");
        m_Specular[(int)gtype] = content_manager.Load<Texture2D>(name + "_spec");
    }

    /// <summary>
    /// The plane has an up normal and a distance of zero, which is y = 0, the same height as every
    /// quad vertex.
    /// </summary>
    public static Plane GetPlane()
    {
        return new Plane(Vector3.Up, 0.0f);
    }

    public static void Draw()
    {

        if (!Visible)
        {
            return;
        }

        Profiler.Start("FloorDraw");

        // The technique is chosen again on every draw, so a game-mode change takes effect on the
        // next frame.
        if (GameModeManager.GetCurrentMode().IsSurvivalMode())
        {
            m_FloorEffect.CurrentTechnique = m_FloorEffect.Techniques["Survival"];
        }
        else
        {
            m_FloorEffect.CurrentTechnique = m_FloorEffect.Techniques["BasicEffect"];
        }

        Camera camera = CameraManager.GetCurrentCamera();

        // The debug enums are read into plain values here, so menu changes are picked up every
        // frame.
        EGroundTypes ground_type = GROUND_TYPE;
        EGroundTypes ground_type_2 = GROUND_TYPE_2;
        EGroundTypes ground_type_3 = GROUND_TYPE_3;

        Texture2D texture = m_Textures[(int)ground_type];
        Texture2D texture_2 = m_Textures[(int)ground_type_2];
        Texture2D texture_3 = m_Textures[(int)ground_type_3];

        Texture2D normal_map = m_Normals[(int)ground_type];
        Texture2D specular_map = m_Specular[(int)ground_type];

        m_FloorEffect.Parameters["ShadowMap"].SetValue(GraphicsManager.GetShadowMapTexture());
        m_FloorEffect.Parameters["LightViewProj"].SetValue(camera.GetLightViewProjection());

        m_FloorEffect.Parameters["Texture"].SetValue(texture);
        m_FloorEffect.Parameters["Texture2"].SetValue(texture_2);
        m_FloorEffect.Parameters["Texture3"].SetValue(texture_3);
        m_FloorEffect.Parameters["NormalMap"].SetValue(normal_map);
        m_FloorEffect.Parameters["SpecularMap"].SetValue(specular_map);
        m_FloorEffect.Parameters["BlendMap"].SetValue(m_BlendMap);
        m_FloorEffect.Parameters["EyePosition"].SetValue(camera.GetPosition());

        m_FloorEffect.Parameters["World"].SetValue(Matrix.Identity);
        m_FloorEffect.Parameters["View"].SetValue(camera.GetView());
        m_FloorEffect.Parameters["Projection"].SetValue(camera.GetProjection());

        m_FloorEffect.Parameters["AmbientColour"].SetValue(Lighting.GetAmbientColourVec3());
        // Both light directions are negated before they are passed to the effect.
        m_FloorEffect.Parameters["Light1Direction"].SetValue(-Lighting.GetLight1Direction());
        m_FloorEffect.Parameters["Light1Colour"].SetValue(Lighting.GetLight1Colour());
        m_FloorEffect.Parameters["Light2Direction"].SetValue(-Lighting.GetLight2Direction());
        m_FloorEffect.Parameters["Light2Colour"].SetValue(Lighting.GetLight2Colour());
        m_FloorEffect.Parameters["DepthBias"].SetValue((float)FLOOR_SHADOW_DEPTH_BIAS);

        // The vertex declaration must be set on the device before DrawUserIndexedPrimitives reads
        // m_Vertices.
        GraphicsManager.GetDevice().VertexDeclaration = m_QuadVertexDecl;

        // Sampler slots 0 to 5 are set to Mirror on U and V, so the 0 to 400 UVs tile by mirroring
        // rather than being clamped.
        for (int i = 0; i <= 5; ++i)
        {
            GraphicsManager.GetDevice().SamplerStates[i].AddressU = TextureAddressMode.Mirror;
            GraphicsManager.GetDevice().SamplerStates[i].AddressV = TextureAddressMode.Mirror;
        }

        m_FloorEffect.Begin();
        // Every pass of the chosen technique draws the whole quad once.
        for (int i = 0; i < m_FloorEffect.CurrentTechnique.Passes.Count; i++)
        {
            EffectPass pass = m_FloorEffect.CurrentTechnique.Passes[i];
            pass.Begin();

            // The call draws 4 vertices, starting at 0, as 2 triangles from the 6 indices.
            GraphicsManager.GetDevice().DrawUserIndexedPrimitives(PrimitiveType.TriangleList, m_Vertices, 0, 4, m_Indices, 0, 2);

            pass.End();
        }
        m_FloorEffect.End();

        Profiler.End();
    }

    /// <summary>
    /// The private constructor prevents instances, since every member is static.
    /// </summary>
    private Floor()
    {
    }

    /// <summary>
    /// Vertex 0 at (-200, 0, -200) gets UV (0, 400), and vertex 1 at (200, 0, -200) gets UV (0, 0).
    /// The U and V axes are therefore swapped relative to X and Z. The indices (0, 1, 2) and (2, 1,
    /// 3) form two triangles that share the edge from vertex 1 to vertex 2.
    /// </summary>
    private static void FillVertices()
    {
        Vector2 bottom_left_tex_coord = new Vector2(0, 0);
        Vector2 bottom_right_tex_coord = new Vector2(FLOOR_SIZE, 0);
        Vector2 top_left_tex_coord = new Vector2(0, FLOOR_SIZE);
        Vector2 top_right_tex_coord = new Vector2(FLOOR_SIZE, FLOOR_SIZE);

        for (int i = 0; i < m_Vertices.Length; ++i)
        {
            m_Vertices[i].Normal = new Vector3(0.0f, 1.0f, 0.0f);
        }

        m_Vertices[0].Position = new Vector3(-HALF_FLOOR_SIZE, 0.0f, -HALF_FLOOR_SIZE);
        m_Vertices[0].TextureCoordinate = top_left_tex_coord;

        m_Vertices[1].Position = new Vector3(HALF_FLOOR_SIZE, 0.0f, -HALF_FLOOR_SIZE);
        m_Vertices[1].TextureCoordinate = bottom_left_tex_coord;

        m_Vertices[2].Position = new Vector3(-HALF_FLOOR_SIZE, 0.0f, HALF_FLOOR_SIZE);
        m_Vertices[2].TextureCoordinate = top_right_tex_coord;

        m_Vertices[3].Position = new Vector3(HALF_FLOOR_SIZE, 0.0f, HALF_FLOOR_SIZE);
        m_Vertices[3].TextureCoordinate = bottom_right_tex_coord;

        m_Indices[0] = 0;
        m_Indices[1] = 1;
        m_Indices[2] = 2;
        m_Indices[3] = 2;
        m_Indices[4] = 1;
        m_Indices[5] = 3;
    }

    /// <summary>
    /// The box has zero height because both corners sit at y = 0.
    /// </summary>
    public static BoundingBox GetExtents()
    {
        BoundingBox bounding_box = new BoundingBox(new Vector3(-HALF_FLOOR_SIZE, 0.0f, -HALF_FLOOR_SIZE),
            new Vector3(HALF_FLOOR_SIZE, 0.0f, HALF_FLOOR_SIZE));
        return bounding_box;
    }
}
