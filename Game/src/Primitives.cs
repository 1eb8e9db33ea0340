/*
 * Collects lines, flat quads, soft textured ribbons (alpha-blended and additive) and scrolling
 * dashed ribbons into fixed-size static arrays during a frame, then renders each batch with one
 * shared effect when Draw runs. The Add methods only append vertices (and, for quads and ribbons,
 * six indices per four vertices) and advance a per-batch counter. Each Draw helper skips an empty
 * batch, sets device and effect state, issues one user-primitive draw per effect pass using the
 * current camera's view and projection, and then zeroes its counters. Init must run before the
 * first Draw because it creates the vertex declarations and loads the effect and both textures.
 * Geometry added after Draw waits for the next Draw call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class Primitives
{
    #region main static interface

    //Lines

    public static void AddLine(Vector3 start, Vector3 end, Color colour)
    {
        // Writes two consecutive entries with no capacity check, so more than MAX_LINE_POINTS
        // (160000 lines) before a Draw makes the array index throw IndexOutOfRangeException.
        s_LinePointList[s_CurrentLinePoint++] = new VertexPositionColor(start, colour);
        s_LinePointList[s_CurrentLinePoint++] = new VertexPositionColor(end, colour);
    }

    public static void AddDebugAxes(Vector3 position)
    {
        // Three 0.2-unit lines from one origin, coloured red, green and blue along X, Y and Z.
        AddLine(position, position + new Vector3(0.2f, 0.0f, 0.0f), Color.Red);
        AddLine(position, position + new Vector3(0.0f, 0.2f, 0.0f), Color.Green);
        AddLine(position, position + new Vector3(0.0f, 0.0f, 0.2f), Color.Blue);
    }

    //Simple Quads (no transformation needed)

    public static void AddQuad(Vector3 bottom_left, Vector3 upper_left, Vector3 bottom_right, Vector3 upper_right, Color colour)
    {
        //Record initial points in list this will be base of indices
        int initial_vertex_index = s_CurrentQuadPoint;

        //Add Vertices
        s_QuadVertices[s_CurrentQuadPoint++] = new VertexPositionColor(bottom_left, colour);
        // Vertex order matters because the indices below refer to slots 0 to 3 relative to
        // initial_vertex_index.
        s_QuadVertices[s_CurrentQuadPoint++] = new VertexPositionColor(upper_left, colour);
        s_QuadVertices[s_CurrentQuadPoint++] = new VertexPositionColor(bottom_right, colour);
        s_QuadVertices[s_CurrentQuadPoint++] = new VertexPositionColor(upper_right, colour);

        //Add indices
        s_QuadIndices[s_CurrentQuadIndex++] = initial_vertex_index + 0;
        s_QuadIndices[s_CurrentQuadIndex++] = initial_vertex_index + 1;
        s_QuadIndices[s_CurrentQuadIndex++] = initial_vertex_index + 2;

        //Winding fix on same quad
        s_QuadIndices[s_CurrentQuadIndex++] = initial_vertex_index + 2;
        // The second triangle is 2,1,3 rather than 1,2,3 so both triangles wind the same way:
        // bottom_left, upper_left, bottom_right and then bottom_right, upper_left, upper_right.
        s_QuadIndices[s_CurrentQuadIndex++] = initial_vertex_index + 1;
        s_QuadIndices[s_CurrentQuadIndex++] = initial_vertex_index + 3;
    }
    //SoftLines

    public static void AddSoftLineHorizontal(Vector3 start, Vector3 end, float thickness, Color colour, bool additive)
    {
        // The direction only supplies the side vector and is not normalised itself.
        Vector3 direction = (end - start);

        //calc a vector poinitng to the right of the line, at thickness distance
        Vector3 right = Vector3.Cross(direction, Vector3.Up);
        // For start (0,0,0) and end (1,0,0) the cross product with Up is (0,0,1), so the ribbon
        // lies flat in the horizontal plane and spans z from -thickness to +thickness. A line that
        // runs straight up or down, or has zero length, gives a zero cross product that has no
        // direction to normalise.
        right.Normalize();
        right *= thickness;

        // The additive flag only chooses which batch gets the quad, and that choice fixes the
        // blend mode at draw time.
        if (additive) { AddSoftLineAdditive(start, end, right, thickness, colour); }
        else { AddSoftLine(start, end, right, thickness, colour); }
    }

    /// <summary>
    /// The direction of the line is not used; the ribbon always extends thickness above and below
    /// the line, so its total height is 2 * thickness.
    /// </summary>
    public static void AddSoftLineVertical(Vector3 start, Vector3 end, float thickness, Color colour, bool additive)
    {
        //offset vector pointing straight down, at thickness distance
        Vector3 right = Vector3.Down;
        right *= thickness;

        if (additive) { AddSoftLineAdditive(start, end, right, thickness, colour); }
        else { AddSoftLine(start, end, right, thickness, colour); }
    }

    /// <summary>
    /// right arrives as a copy of the caller's struct, so normalising it here leaves the caller's
    /// vector unchanged.
    /// </summary>
    public static void AddSoftLineDirectlyVertical(Vector3 start, Vector3 end, Vector3 right, float thickness, Color colour, bool additive)
    {
        //Create a vector facing fully along the given up vector, with thickness length
        right.Normalize();
        right *= thickness;

        if (additive) { AddSoftLineAdditive(start, end, right, thickness, colour); }
        else { AddSoftLine(start, end, right, thickness, colour); }
    }

    private static void AddSoftLine(Vector3 start, Vector3 end, Vector3 right, float thickness, Color colour)
    {
        //Record initial points in list this will be base of indices
        int initial_vertex_index = s_CurrentSoftLineVert;

        // u runs 0 to 1 across the width and v runs 0 to 1 from start to end, so the whole texture
        // is stretched once over each ribbon.
        s_SoftLineVertices[s_CurrentSoftLineVert++] = new VertexPositionColorTexture(start + right, colour, new Vector2(0.0f, 0.0f));
        s_SoftLineVertices[s_CurrentSoftLineVert++] = new VertexPositionColorTexture(start - right, colour, new Vector2(1.0f, 0.0f));
        s_SoftLineVertices[s_CurrentSoftLineVert++] = new VertexPositionColorTexture(end + right, colour, new Vector2(0.0f, 1.0f));
        s_SoftLineVertices[s_CurrentSoftLineVert++] = new VertexPositionColorTexture(end - right, colour, new Vector2(1.0f, 1.0f));

        //Indices
        s_SoftLineIndices[s_CurrentSoftLineIndex++] = initial_vertex_index + 0;
        s_SoftLineIndices[s_CurrentSoftLineIndex++] = initial_vertex_index + 1;
        s_SoftLineIndices[s_CurrentSoftLineIndex++] = initial_vertex_index + 2;

        // Same two-triangle layout as AddQuad, six indices per four vertices, which keeps the
        // index arrays at 1.5 times the vertex capacity.
        s_SoftLineIndices[s_CurrentSoftLineIndex++] = initial_vertex_index + 2;
        s_SoftLineIndices[s_CurrentSoftLineIndex++] = initial_vertex_index + 1;
        s_SoftLineIndices[s_CurrentSoftLineIndex++] = initial_vertex_index + 3;
    }

    private static void AddSoftLineAdditive(Vector3 start, Vector3 end, Vector3 right, float thickness, Color colour)
    {
        //Record initial points in list this will be base of indices
        int initial_vertex_index = s_CurrentSoftLineVertAdditive;

        // Same layout as AddSoftLine, but written into the additive arrays so the two batches can
        // use different blend modes.
        s_SoftLineVerticesAdditive[s_CurrentSoftLineVertAdditive++] = new VertexPositionColorTexture(start + right, colour, new Vector2(0.0f, 0.0f));
        s_SoftLineVerticesAdditive[s_CurrentSoftLineVertAdditive++] = new VertexPositionColorTexture(start - right, colour, new Vector2(1.0f, 0.0f));
        s_SoftLineVerticesAdditive[s_CurrentSoftLineVertAdditive++] = new VertexPositionColorTexture(end + right, colour, new Vector2(0.0f, 1.0f));
        s_SoftLineVerticesAdditive[s_CurrentSoftLineVertAdditive++] = new VertexPositionColorTexture(end - right, colour, new Vector2(1.0f, 1.0f));

        //Indices
        s_SoftLineIndicesAdditive[s_CurrentSoftLineIndexAdditive++] = initial_vertex_index + 0;
        s_SoftLineIndicesAdditive[s_CurrentSoftLineIndexAdditive++] = initial_vertex_index + 1;
        s_SoftLineIndicesAdditive[s_CurrentSoftLineIndexAdditive++] = initial_vertex_index + 2;

        s_SoftLineIndicesAdditive[s_CurrentSoftLineIndexAdditive++] = initial_vertex_index + 2;
        s_SoftLineIndicesAdditive[s_CurrentSoftLineIndexAdditive++] = initial_vertex_index + 1;
        s_SoftLineIndicesAdditive[s_CurrentSoftLineIndexAdditive++] = initial_vertex_index + 3;
    }
    //Dashed Lines

    public static void AddSoftDashedLine(Vector3 start, Vector3 end, float thickness, Color colour, float dash_seperation, float uv_animation)
    {
        Vector3 direction = (end - start);

        //calc a vector poinitng to the right of the line, at thickness distance
        Vector3 right = Vector3.Cross(direction, Vector3.Up);
        right.Normalize();
        right *= thickness;

        // Number of times the texture repeats along the line. For length 10 and dash_seperation 2
        // this is 5; a dash_seperation of 0 makes it infinite.
        float dash_amount = direction.Length() / dash_seperation;

        //Record initial points in list this will be base of indices
        int initial_vertex_index = s_CurrentDashLineVert;

        //Add 4 vertices for the given line segment
        float uv_start = 0.0f + uv_animation;
        // v spans from uv_animation to uv_animation + dash_amount, so with V wrapping the texture
        // repeats dash_amount times. Raising uv_animation from frame to frame slides the pattern
        // along the line.
        float uv_end = dash_amount + uv_animation;

        // u is fixed at 0 and 1 across the width as in the soft lines; only v carries the dash
        // repetition.
        s_DashLineVertices[s_CurrentDashLineVert++] = new VertexPositionColorTexture(start + right, colour, new Vector2(0.0f, uv_start));
        s_DashLineVertices[s_CurrentDashLineVert++] = new VertexPositionColorTexture(start - right, colour, new Vector2(1.0f, uv_start));
        s_DashLineVertices[s_CurrentDashLineVert++] = new VertexPositionColorTexture(end + right, colour, new Vector2(0.0f, uv_end));
        s_DashLineVertices[s_CurrentDashLineVert++] = new VertexPositionColorTexture(end - right, colour, new Vector2(1.0f, uv_end));

        //Indices
        s_DashLineIndices[s_CurrentDashLineIndex++] = initial_vertex_index + 0;
        s_DashLineIndices[s_CurrentDashLineIndex++] = initial_vertex_index + 1;
        s_DashLineIndices[s_CurrentDashLineIndex++] = initial_vertex_index + 2;

        s_DashLineIndices[s_CurrentDashLineIndex++] = initial_vertex_index + 2;
        s_DashLineIndices[s_CurrentDashLineIndex++] = initial_vertex_index + 1;
        s_DashLineIndices[s_CurrentDashLineIndex++] = initial_vertex_index + 3;
    }

    //Draw all lines batched together
    //Call once per frame, after all draw calls have been submitted for this frame

    public static void Draw()
    {
        // Start and End must stay paired around all the batch draws.
        Profiler.Start("PrimitivesDraw");

        // Batches draw in this fixed order, so later batches blend over earlier ones where they
        // overlap on screen.
        DrawLines();
        DrawQuads();

        DrawSoftLines();
        DrawSoftLinesAdditive();
        DrawDashLines();

        Profiler.End();
    }

    #endregion

    #region static methods

    //Internal method
    //assumes submission of lines has been completed
    private static void DrawLines()
    {
        // Fewer than two points means not even one complete line.
        if (s_CurrentLinePoint <= 1) 
        {
            //nothing to draw
            return;
        }

        //Setup aspects of Device state that wont be changed
        //per pass

        // Lines use the untextured colour technique, like quads; the strips leave it textured.
        s_Effect.CurrentTechnique = s_Effect.Techniques["Colour"];
        // Only this batch sets ShaderIndex, and the effect keeps the value for the batches that
        // follow.
        s_Effect.Parameters["ShaderIndex"].SetValue(1);

        // Every batch sets its own camera parameters at draw time, so the camera current during
        // Draw applies to all submitted geometry, not the camera active when it was added.
        s_Effect.Parameters["EyePosition"].SetValue(CameraManager.GetCurrentCamera().GetPosition());

        s_Effect.Parameters["World"].SetValue(Matrix.Identity);
        s_Effect.Parameters["View"].SetValue(CameraManager.GetCurrentCamera().GetView());
        s_Effect.Parameters["Projection"].SetValue(CameraManager.GetCurrentCamera().GetProjection());

        // The declaration must match the VertexPositionColor element type stored in
        // s_LinePointList.
        GraphicsManager.GetDevice().VertexDeclaration = s_BasicVertexDecl;

        s_Effect.Begin();

        // One draw per pass of the technique, each between pass.Begin and pass.End inside the
        // effect's Begin/End.
        for (int i = 0; i < s_Effect.CurrentTechnique.Passes.Count; ++i)
        {
            // Draw using the generic Draw function. It calls the 
            //current technique and renders using our vertex type.

            EffectPass pass = s_Effect.CurrentTechnique.Passes[i];
            pass.Begin();
            // Primitive count is points halved, rounded up: 6 points give (6 + 1) / 2 = 3 lines.
            // AddLine always adds pairs, so the count is always even.
            GraphicsManager.GetDevice().DrawUserPrimitives(PrimitiveType.LineList, s_LinePointList, 0, (s_CurrentLinePoint + 1) / 2);
            pass.End();
        }

        s_Effect.End();

        // Resetting the counter empties the batch without clearing the array; the stale entries
        // are overwritten next frame.
        s_CurrentLinePoint = 0;
    }

    private static void DrawQuads()
    {
        // Fewer than four vertices means no complete quad has been added.
        if (s_CurrentQuadPoint <= 3)
        {
            //nothing to draw
            return;
        }

        s_Effect.CurrentTechnique = s_Effect.Techniques["Colour"];

        s_Effect.Parameters["EyePosition"].SetValue(CameraManager.GetCurrentCamera().GetPosition());

        s_Effect.Parameters["World"].SetValue(Matrix.Identity);
        s_Effect.Parameters["View"].SetValue(CameraManager.GetCurrentCamera().GetView());
        s_Effect.Parameters["Projection"].SetValue(CameraManager.GetCurrentCamera().GetProjection());

        GraphicsManager.GetDevice().VertexDeclaration = s_BasicVertexDecl;

        //Setup aspects of Device state that wont be changed
        //per pass
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        // Standard alpha blending, colour = src * a + dest * (1 - a); with a = 0.25 the quad
        // contributes a quarter and the background keeps three quarters.
        GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
        GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;

        s_Effect.Begin();

        for (int i = 0; i < s_Effect.CurrentTechnique.Passes.Count; ++i)
        {
            // Draw using the generic Draw function. It calls the 
            //current technique and renders using our vertex type.

            EffectPass pass = s_Effect.CurrentTechnique.Passes[i];
            pass.Begin();
            // Triangle count is indices / 3: two quads give 8 vertices and 12 indices, so 4
            // triangles.
            GraphicsManager.GetDevice().DrawUserIndexedPrimitives(PrimitiveType.TriangleList, s_QuadVertices, 0, s_CurrentQuadPoint, s_QuadIndices, 0, s_CurrentQuadIndex/3);
            pass.End();
        }

        s_Effect.End();

        // Both counters reset together because the indices refer to vertex slots from this same
        // frame.
        s_CurrentQuadPoint = 0;
        s_CurrentQuadIndex = 0;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
    }

    private static void DrawSoftLines()
    {
        if (s_CurrentSoftLineVert <= 3)
        {
            //nothing to draw
            return;
        }

        // Textured batches need the declaration that includes texture coordinates.
        GraphicsManager.GetDevice().VertexDeclaration = s_SoftLineVertexDecl;
        // Depth testing stays on but writes are off, so ribbons are hidden behind opaque geometry
        // yet do not hide one another. These render states remain set after this method returns;
        // only CullMode is restored at the end.
        GraphicsManager.GetDevice().RenderState.DepthBufferEnable = true;
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = false;
        //Setup aspects of Device state that wont be changed
        //per pass
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
        GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;

        // Clamping keeps the 0 and 1 edges of each ribbon from picking up texels from the opposite
        // side of the texture.
        GraphicsManager.GetDevice().SamplerStates[0].AddressU = TextureAddressMode.Clamp;
        GraphicsManager.GetDevice().SamplerStates[0].AddressV = TextureAddressMode.Clamp;

        s_Effect.CurrentTechnique = s_Effect.Techniques["TexturedColour"];

        s_Effect.Parameters["EyePosition"].SetValue(CameraManager.GetCurrentCamera().GetPosition());

        s_Effect.Parameters["World"].SetValue(Matrix.Identity);
        s_Effect.Parameters["View"].SetValue(CameraManager.GetCurrentCamera().GetView());
        s_Effect.Parameters["Projection"].SetValue(CameraManager.GetCurrentCamera().GetProjection());

        // One texture serves every soft line in the batch, which is what lets them go out in a
        // single draw call.
        s_Effect.Parameters["Texture"].SetValue(s_SoftLineTexture);

        s_Effect.Begin();

        for (int i = 0; i < s_Effect.CurrentTechnique.Passes.Count; ++i)
        {
            // Draw using the generic Draw function. It calls the 
            //current technique and renders using our vertex type.

            EffectPass pass = s_Effect.CurrentTechnique.Passes[i];
            pass.Begin();
            // Same count rule as quads: indices / 3 triangles over s_CurrentSoftLineVert vertices.
            GraphicsManager.GetDevice().DrawUserIndexedPrimitives(PrimitiveType.TriangleList, s_SoftLineVertices, 0, s_CurrentSoftLineVert, s_SoftLineIndices, 0, s_CurrentSoftLineIndex/3);
            pass.End();
        }

        s_Effect.End();

        s_CurrentSoftLineVert = 0;
        s_CurrentSoftLineIndex = 0;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
    }

    private static void DrawSoftLinesAdditive()
    {
        // Shares the empty check of the normal soft lines but tests the additive counter.
        if (s_CurrentSoftLineVertAdditive <= 3)
        {
            //nothing to draw
            return;
        }

        GraphicsManager.GetDevice().VertexDeclaration = s_SoftLineVertexDecl;
        GraphicsManager.GetDevice().RenderState.DepthBufferEnable = true;
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = false;
        //Setup aspects of Device state that wont be changed
        //per pass
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
        // Additive blending, colour = src * a + dest. With a = 1, src 0.6 and dest 0.5 give 1.1,
        // so overlapping lines add up and brighten.
        GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.One;

        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;

        GraphicsManager.GetDevice().SamplerStates[0].AddressU = TextureAddressMode.Clamp;
        GraphicsManager.GetDevice().SamplerStates[0].AddressV = TextureAddressMode.Clamp;

        s_Effect.CurrentTechnique = s_Effect.Techniques["TexturedColour"];

        s_Effect.Parameters["EyePosition"].SetValue(CameraManager.GetCurrentCamera().GetPosition());

        s_Effect.Parameters["World"].SetValue(Matrix.Identity);
        s_Effect.Parameters["View"].SetValue(CameraManager.GetCurrentCamera().GetView());
        s_Effect.Parameters["Projection"].SetValue(CameraManager.GetCurrentCamera().GetProjection());

        s_Effect.Parameters["Texture"].SetValue(s_SoftLineTexture);

        s_Effect.Begin();

        for (int i = 0; i < s_Effect.CurrentTechnique.Passes.Count; ++i)
        {
            // Draw using the generic Draw function. It calls the 
            //current technique and renders using our vertex type.

            EffectPass pass = s_Effect.CurrentTechnique.Passes[i];
            pass.Begin();
            GraphicsManager.GetDevice().DrawUserIndexedPrimitives(PrimitiveType.TriangleList, s_SoftLineVerticesAdditive, 0, s_CurrentSoftLineVertAdditive, s_SoftLineIndicesAdditive, 0, s_CurrentSoftLineIndexAdditive / 3);
            pass.End();
        }

        s_Effect.End();

        s_CurrentSoftLineVertAdditive = 0;
        s_CurrentSoftLineIndexAdditive = 0;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
    }

    private static void DrawDashLines()
    {
        // Fewer than four vertices means no complete dashed quad has been added.
        if (s_CurrentDashLineVert <= 3)
        {
            //nothing to draw
            return;
        }

        // Dashed lines reuse the soft-line vertex declaration since both store position, colour
        // and texture coordinates.
        GraphicsManager.GetDevice().VertexDeclaration = s_SoftLineVertexDecl;
        //Setup aspects of Device state that wont be changed
        //per pass
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = true;
        GraphicsManager.GetDevice().RenderState.SourceBlend = Blend.SourceAlpha;
        GraphicsManager.GetDevice().RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.None;

        GraphicsManager.GetDevice().SamplerStates[0].AddressU = TextureAddressMode.Clamp;
        // V wraps so that v values beyond 1 repeat the texture along the line; U still clamps
        // across the width.
        GraphicsManager.GetDevice().SamplerStates[0].AddressV = TextureAddressMode.Wrap;

        s_Effect.CurrentTechnique = s_Effect.Techniques["TexturedColour"];

        s_Effect.Parameters["EyePosition"].SetValue(CameraManager.GetCurrentCamera().GetPosition());

        s_Effect.Parameters["World"].SetValue(Matrix.Identity);
        s_Effect.Parameters["View"].SetValue(CameraManager.GetCurrentCamera().GetView());
        s_Effect.Parameters["Projection"].SetValue(CameraManager.GetCurrentCamera().GetProjection());

        s_Effect.Parameters["Texture"].SetValue(s_DashLineTexture);

        s_Effect.Begin();

        for (int i = 0; i < s_Effect.CurrentTechnique.Passes.Count; ++i)
        {
            // Draw using the generic Draw function. It calls the 
            //current technique and renders using our vertex type.

            EffectPass pass = s_Effect.CurrentTechnique.Passes[i];
            pass.Begin();
            // Same count rule as the other indexed batches: indices / 3 triangles.
            GraphicsManager.GetDevice().DrawUserIndexedPrimitives(PrimitiveType.TriangleList, s_DashLineVertices, 0, s_CurrentDashLineVert, s_DashLineIndices, 0, s_CurrentDashLineIndex / 3);
            pass.End();
        }

        s_Effect.End();

        s_CurrentDashLineVert = 0;
        s_CurrentDashLineIndex = 0;
        // Alpha blending is switched off after this last batch, and culling returns to
        // counter-clockwise.
        GraphicsManager.GetDevice().RenderState.AlphaBlendEnable = false;
        GraphicsManager.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
    }

    #endregion

    #region init

    /// <summary>
    /// Must be called once before the first Draw; until then the effect, textures and vertex
    /// declarations are null. The Add methods need none of these, since they only fill arrays.
    /// </summary>
    public static void Init(ContentManager content_manager)
    {
        // Two declarations: the VertexPositionColor one serves lines and quads, and the
        // VertexPositionColorTexture one serves the soft, additive and dashed ribbons.
        s_BasicVertexDecl = new VertexDeclaration(GraphicsManager.GetDevice(), VertexPositionColor.VertexElements);

        s_Effect = content_manager.Load<Effect>("Shaders\\Primitives");

        s_SoftLineTexture = content_manager.Load<Texture2D>("Textures\\Fade");
        s_SoftLineVertexDecl = new VertexDeclaration(GraphicsManager.GetDevice(), VertexPositionColorTexture.VertexElements);

        s_DashLineTexture = content_manager.Load<Texture2D>("Textures\\HalfFade");

    }

    #endregion

    #region members

    /// <summary>
    /// Per-frame capacities. 320000 points hold 160000 lines; the quad and ribbon limits are
    /// multiples of 4 because every quad or ribbon takes four vertices.
    /// </summary>
    private const int MAX_LINE_POINTS = 320000;
    private const int MAX_QUAD_POINTS = 32000;
    private const int MAX_SOFT_LINE_VERTS = 8000;
    private const int MAX_SOFT_LINE_VERTS_ADDITIVE = 16000;
    private const int MAX_DASH_LINE_VERTS = 2000;

    static VertexDeclaration s_BasicVertexDecl;
    static Effect s_Effect;
    static Texture2D s_SoftLineTexture;
    static VertexDeclaration s_SoftLineVertexDecl;
    static Texture2D s_DashLineTexture;

    //Basic untextured lines
    static VertexPositionColor[] s_LinePointList = new VertexPositionColor[MAX_LINE_POINTS];
    static int s_CurrentLinePoint = 0;

    //Basic untextured quads
    static VertexPositionColor[] s_QuadVertices = new VertexPositionColor[MAX_QUAD_POINTS];
    /// <summary>
    /// 48000 = 32000 vertices / 4 * 6 indices, exactly enough for a full vertex array of quads.
    /// </summary>
    static int[] s_QuadIndices = new int[48000];
    static int s_CurrentQuadPoint = 0;
    static int s_CurrentQuadIndex = 0;

    //Assume the quality is high enough that we only need one texture, no batching
    //need seperate vertex decl because of texture coords on soft lines

    //Soft lines, normal alpha
    static VertexPositionColorTexture[] s_SoftLineVertices = new VertexPositionColorTexture[MAX_SOFT_LINE_VERTS];
    /// <summary>
    /// 12000 = 8000 / 4 * 6, so the index array fills at the same point as the vertex array.
    /// </summary>
    static int[] s_SoftLineIndices = new int[12000];
    static int s_CurrentSoftLineVert = 0;
    static int s_CurrentSoftLineIndex = 0;

    //Soft lines, additive (allows overbright)
    static VertexPositionColorTexture[] s_SoftLineVerticesAdditive = new VertexPositionColorTexture[MAX_SOFT_LINE_VERTS_ADDITIVE];
    /// <summary>
    /// 24000 = 16000 / 4 * 6 for the additive batch.
    /// </summary>
    static int[] s_SoftLineIndicesAdditive = new int[24000];
    static int s_CurrentSoftLineVertAdditive = 0;
    static int s_CurrentSoftLineIndexAdditive = 0;

    /// <summary>
    /// 2000 vertices give 500 dashed quads; the 3000 indices are 500 * 6.
    /// </summary>
    static VertexPositionColorTexture[] s_DashLineVertices = new VertexPositionColorTexture[MAX_DASH_LINE_VERTS];
    static int[] s_DashLineIndices = new int[3000];
    static int s_CurrentDashLineVert = 0;
    static int s_CurrentDashLineIndex = 0;

    #endregion

    #region private methods

    //to avoid instancing
    private Primitives() { }

    #endregion
}
