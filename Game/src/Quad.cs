/*
 * Builds a flat textured rectangle from a centre, a facing normal, an up direction and a size, and
 * draws it with a shared effect. MoveTo derives the four corners, and FillVertices writes them
 * with default UVs into a four-vertex, two-triangle list; the setters only change state that Draw
 * reads. Draw pushes camera and lighting values into the effect, sets sampler, cull and optional
 * additive blend state, and renders every pass. Afterwards it sets culling and blending to fixed
 * defaults. The effect, vertex declaration, white texture and content manager are static and come
 * from the first Quad constructed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class Quad
{
    /// <summary>
    /// Taken from the first Quad built, and used by SetEffect for every Quad afterwards.
    /// </summary>
    private static ContentManager s_ContentManager;
    private static Effect s_QuadEffect;
    private static VertexDeclaration s_QuadVertexDecl;
    /// <summary>
    /// Bound by Draw when no texture is given, so an untextured quad shows just its colour
    /// modulation and alpha.
    /// </summary>
    private static Texture2D s_SmallWhiteTexture;

    /// <summary>
    /// Starts as the shared effect. SetEffect swaps in another effect for this quad only, and that
    /// effect must expose the techniques and parameters Draw sets.
    /// </summary>
    private Effect m_Effect;

    private VertexPositionNormalTexture[] m_Vertices;
    private int[] m_Indices;

    private Vector3 m_Origin;
    private Vector3 m_Normal;
    private Vector3 m_Up;
    private Vector3 m_Left;
    private Vector3 m_UpperLeft;
    private Vector3 m_UpperRight;
    private Vector3 m_LowerLeft;
    private Vector3 m_LowerRight;
    private TextureAddressMode m_AddressModeU, m_AddressModeV;

    private bool m_EnableLighting;
    private Vector3 m_ColourModulation;
    private float m_Alpha;

    private bool m_Additive;

    public Quad(ContentManager content_manager, Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
    {
        // Each static is filled only while it is still null, so content_manager arguments from
        // later constructions are ignored for the shared objects.
        if (s_ContentManager == null)
        {
            s_ContentManager = content_manager;
        }

        if (s_QuadEffect == null)
        {
            s_QuadEffect = content_manager.Load<Effect>("Shaders\\QuadEffect");
            s_QuadVertexDecl = new VertexDeclaration(GraphicsManager.GetDevice(), VertexPositionNormalTexture.VertexElements);
        }
        if (s_SmallWhiteTexture == null)
        {
            s_SmallWhiteTexture = content_manager.Load<Texture2D>("Textures\\SmallWhiteTexture");
        }

        m_Effect = s_QuadEffect;
        m_Vertices = new VertexPositionNormalTexture[4];
        m_Indices = new int[6];

        MoveTo(origin, normal, up, width, height);

        m_EnableLighting = false;
        m_ColourModulation = Vector3.One;
        m_Alpha = 1.0f;

        m_AddressModeU = TextureAddressMode.Clamp;
        m_AddressModeV = TextureAddressMode.Clamp;

        m_Additive = false;
    }

    /// <summary>
    /// Corners are offsets of origin along the given vectors, with no normalising, so width and
    /// height come out as given only when normal and up are perpendicular unit vectors. Example:
    /// origin zero, normal (0,0,1), up (0,1,0), width 2 and height 4 give left (-1,0,0), upper left
    /// (-1,2,0), upper right (1,2,0), lower left (-1,-2,0) and lower right (1,-2,0).
    /// </summary>
    public void MoveTo(Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
    {
        m_Origin = origin;
        m_Normal = normal;
        m_Up = up;

        // Left = Normal x Up
        m_Left = Vector3.Cross(normal, m_Up);

        Vector3 horizontalline = (m_Up * height / 2) + origin;
        m_UpperLeft = horizontalline + (m_Left * width / 2);
        m_UpperRight = horizontalline - (m_Left * width / 2);
        m_LowerLeft = m_UpperLeft - m_Up * height;
        m_LowerRight = m_UpperRight - m_Up * height;

        // FillVertices also resets texture coordinates to the full 0 to 1 range, so any
        // SetUVCoordinates call must be repeated after a move.
        FillVertices();
    }

    public void SetEffect(string effect_path)
    {
        m_Effect = s_ContentManager.Load<Effect>(effect_path);
    }

    public void SetEnableDefaultLighting(bool enable_lighting)
    {
        m_EnableLighting = enable_lighting;
    }

    public void SetColourModulation(Vector3 colour_mod)
    {
        m_ColourModulation = colour_mod;
    }

    public void SetAlpha(float alpha)
    {
        m_Alpha = alpha;
    }

    public void SetAdditive(bool additive)
    {
        m_Additive = additive;
    }

    public Effect GetEffect()
    {
        return m_Effect;
    }

    public void Draw(Texture2D tex)
    {
        if (tex != null)
        {
            m_Effect.Parameters["Texture"].SetValue(tex);
        }
        else
        {
            m_Effect.Parameters["Texture"].SetValue(s_SmallWhiteTexture);
        }

        if (m_EnableLighting)
        {
            // Technique names are looked up in whichever effect is current, so a custom effect
            // needs both of them.
            m_Effect.CurrentTechnique = m_Effect.Techniques["BasicEffect"];
        }
        else
        {
            m_Effect.CurrentTechnique = m_Effect.Techniques["BasicEffectNoLighting"];
        }

        // Apply lighting information
        m_Effect.Parameters["EyePosition"].SetValue(CameraManager.GetCurrentCamera().GetPosition());
        // The world matrix is identity because the vertices already hold world-space positions.
        m_Effect.Parameters["World"].SetValue(Matrix.Identity);
        m_Effect.Parameters["View"].SetValue(CameraManager.GetCurrentCamera().GetView());
        m_Effect.Parameters["Projection"].SetValue(CameraManager.GetCurrentCamera().GetProjection());
        m_Effect.Parameters["AmbientLightColor"].SetValue(Lighting.GetAmbientColourVec3());
        m_Effect.Parameters["DirLight0Direction"].SetValue(Lighting.GetLight1Direction());
        m_Effect.Parameters["DirLight0DiffuseColor"].SetValue(Lighting.GetLight1Colour());
        m_Effect.Parameters["DirLight0SpecularColor"].SetValue(Lighting.GetLight1Colour());
        m_Effect.Parameters["DirLight1Direction"].SetValue(Lighting.GetLight2Direction());
        m_Effect.Parameters["DirLight1DiffuseColor"].SetValue(Lighting.GetLight2Colour());
        m_Effect.Parameters["DirLight1SpecularColor"].SetValue(Lighting.GetLight2Colour());

        m_Effect.Parameters["DiffuseColor"].SetValue(m_ColourModulation);
        m_Effect.Parameters["Alpha"].SetValue(m_Alpha);

        GraphicsManager.GetDevice().VertexDeclaration = s_QuadVertexDecl;
        GraphicsManager.GetDevice().SamplerStates[0].AddressU = m_AddressModeU;
        GraphicsManager.GetDevice().SamplerStates[0].AddressV = m_AddressModeV;
        // Culling is off so the quad is visible from both sides whatever its winding.
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;

        // Setup Additive if we need it
        if (m_Additive)
        {
            // Additive blending adds alpha-weighted source colour onto the target. Depth testing
            // stays on, so nearer geometry still hides the quad, but it writes no depth, so
            // overlapping additive quads do not block one another.
            GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
            GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.One;
            GraphicsManager.GetDevice().RenderState.DepthBufferEnable = true;
            GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = false;
        }

        m_Effect.Begin();
        for (int p = 0; p < m_Effect.CurrentTechnique.Passes.Count; p++)
        {
            EffectPass pass = m_Effect.CurrentTechnique.Passes[p];
            pass.Begin();

            // Draws four vertices as two triangles, using the six indices set in FillVertices.
            GraphicsManager.GetDevice().DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList,  
                                                                                                m_Vertices, 0, 4, 
                                                                                                m_Indices, 0, 2);

            pass.End();
        }
        m_Effect.End();

        // Sets counter-clockwise culling and source-alpha over inverse-source-alpha blending for
        // whatever draws next.
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
        GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;
    }

    /// <summary>
    /// Vertex slots hold lower left, upper left, lower right and upper right in that order, so each
    /// argument goes to the slot of its matching corner.
    /// </summary>
    public void SetUVCoordinates(Vector2 upper_left, Vector2 upper_right, Vector2 lower_left, Vector2 lower_right)
    {
        m_Vertices[0].TextureCoordinate = lower_left;
        m_Vertices[1].TextureCoordinate = upper_left;
        m_Vertices[2].TextureCoordinate = lower_right;
        m_Vertices[3].TextureCoordinate = upper_right;
    }

    public void SetTextureAddressMode(TextureAddressMode u, TextureAddressMode v)
    { 
        m_AddressModeU = u; 
        m_AddressModeV = v;
    }

    private void FillVertices()
    {
        Vector2 ul = new Vector2(0, 0);
        Vector2 ur = new Vector2(1, 0);
        Vector2 ll = new Vector2(0, 1);
        Vector2 lr = new Vector2(1, 1);

        for (int i = 0; i < m_Vertices.Length; i++)
        {
            m_Vertices[i].Normal = m_Normal;
        }

        m_Vertices[0].Position = m_LowerLeft;
        m_Vertices[0].TextureCoordinate = ll;
        m_Vertices[1].Position = m_UpperLeft;
        m_Vertices[1].TextureCoordinate = ul;
        m_Vertices[2].Position = m_LowerRight;
        m_Vertices[2].TextureCoordinate = lr;
        m_Vertices[3].Position = m_UpperRight;
        m_Vertices[3].TextureCoordinate = ur;

        // Triangles (0,1,2) and (2,1,3), that is lower left, upper left, lower right, then lower
        // right, upper left, upper right, sharing the diagonal from upper left to lower right.
        m_Indices[0] = 0;
        m_Indices[1] = 1;
        m_Indices[2] = 2;
        m_Indices[3] = 2;
        m_Indices[4] = 1;
        m_Indices[5] = 3;
    }
}
