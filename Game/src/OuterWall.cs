/*
 * Builds and draws the four walls of an axis-aligned box, each facing into the box. Init must run
 * before Draw: it sizes four quads from the box, loads textures shared by every instance, and
 * precomputes the start, end and step vectors of a line grid for each face. Draw then picks a look
 * by game mode. In survival mode the quads are drawn dark and a pulsing green grid is drawn over
 * each face in view; otherwise the quads are lit, tinted by the light colour and textured.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class OuterWall
{
    public OuterWall()
    {
    }

    /// <summary>
    /// Static, so the first Init loads these and every later Init on any instance reuses them.
    /// </summary>
    private static Texture2D s_WallTexture = null;
    private static Texture2D s_SmallWhiteTexture = null;

    private Quad[] m_WallQuads = null;

    private BoundingBox m_WallBounds = new BoundingBox();

    /// <summary>
    /// Gap in world units between neighbouring grid lines, both along a face and up it.
    /// </summary>
    private const float SPACING = 4.0f;
    private const float THICKNESS = 0.18f;

    /// <summary>
    /// Per-face grid data, indexed 0 to 3. Face 0 runs along the min-Z side in +X, 1 along the
    /// min-X side in +Z, 2 along the max-Z side in -X, and 3 along the max-X side in -Z.
    /// </summary>
    private Vector3[] START_POINTS = null;
    private Vector3[] END_VERTICAL_POINTS = null;
    private Vector3[] END_HORIZONTAL_POINTS = null;
    private Vector3[] HORIZONTAL_STEP = null;
    private Vector3[] HORIZONTAL_LINE_RIGHT_VEC = null;

    /// <summary>
    /// Initalizes the outer wall ready for creation
    /// </summary>
    /// <param name="content_manager">Content manager</param>
    /// <param name="wall_size">The bounding box of the wall</param>
    public void Init(Microsoft.Xna.Framework.Content.ContentManager content_manager, BoundingBox wall_size)
    {
        m_WallBounds = wall_size;

        // X gives the length of the Z-facing walls, Z the length of the X-facing walls, and Y the
        // wall height.
        float width = wall_size.Max.X - wall_size.Min.X;
        float height = wall_size.Max.Z - wall_size.Min.Z;
        float wall_height = wall_size.Max.Y - wall_size.Min.Y;

        m_WallQuads = new Quad[4];

        // Each quad is centred on the middle of one side of the box at half height. Its normal
        // points into the box, so the walls face the space they enclose.
        Vector3 half_width_vector = new Vector3(wall_size.Min.X + (width / 2), wall_size.Min.Y + (wall_height / 2), wall_size.Min.Z);
        Vector3 half_height_vector = new Vector3(wall_size.Max.X, wall_size.Min.Y + (wall_height / 2), wall_size.Min.Z + (height / 2));

        Vector3 half_width_vector2 = new Vector3(wall_size.Min.X + (width / 2), wall_size.Min.Y + (wall_height / 2), wall_size.Max.Z);
        Vector3 half_height_vector2 = new Vector3(wall_size.Min.X, wall_size.Min.Y + (wall_height / 2), wall_size.Min.Z + (height / 2));

        m_WallQuads[0] = new Quad(content_manager, half_width_vector, new Vector3(0.0f, 0.0f, 1.0f), Vector3.Up, width, wall_height);
        m_WallQuads[1] = new Quad(content_manager, half_height_vector, new Vector3(-1.0f, 0.0f, 0.0f), Vector3.Up, height, wall_height);

        m_WallQuads[2] = new Quad(content_manager, half_width_vector2, new Vector3(0.0f, 0.0f, -1.0f), Vector3.Up, width, wall_height);
        m_WallQuads[3] = new Quad(content_manager, half_height_vector2, new Vector3(1.0f, 0.0f, 0.0f), Vector3.Up, height, wall_height);

        // U repeats the texture once per wall height of length, so texels stay square. For
        // example, a wall 40 wide and 10 high gives u = 4.
        float u = width / wall_height;
        float v = height / wall_height;

        m_WallQuads[0].SetUVCoordinates(new Vector2(0.0f, 0.0f), new Vector2(u, 0.0f), new Vector2(0.0f, 1.0f), new Vector2(u, 1.0f));
        m_WallQuads[1].SetUVCoordinates(new Vector2(0.0f, 0.0f), new Vector2(v, 0.0f), new Vector2(0.0f, 1.0f), new Vector2(v, 1.0f));

        m_WallQuads[2].SetUVCoordinates(new Vector2(0.0f, 0.0f), new Vector2(u, 0.0f), new Vector2(0.0f, 1.0f), new Vector2(u, 1.0f));
        m_WallQuads[3].SetUVCoordinates(new Vector2(0.0f, 0.0f), new Vector2(v, 0.0f), new Vector2(0.0f, 1.0f), new Vector2(v, 1.0f));

        for (int i = 0; i < m_WallQuads.Length; i++)
        {
            // Mirroring along U hides the seams between repeats; V only spans 0 to 1, so it is
            // clamped.
            m_WallQuads[i].SetTextureAddressMode(TextureAddressMode.Mirror, TextureAddressMode.Clamp);
            m_WallQuads[i].SetEnableDefaultLighting(true);
        }



        if (s_WallTexture == null)
        { 
            s_WallTexture = content_manager.Load<Texture2D>("Textures\\pipes1");
        }

        if (s_SmallWhiteTexture == null)
        { 
            s_SmallWhiteTexture = content_manager.Load<Texture2D>("Textures\\SmallWhiteTexture");
        }

        // Offset of the full wall height, used to move between floor and top.
        Vector3 up_offset = new Vector3(0, wall_height, 0);

        // Small nudge inward in X and Z, so grid lines sit just inside the quad planes rather than
        // in them.
        Vector3 EPSILON = new Vector3(0.005f, 0, 0.005f);

        // Faces 0 and 1 start at the min corner; faces 2 and 3 start at the max-X, max-Z corner.
        // All four start at floor level.
        START_POINTS = new Vector3[]
        {
            m_WallBounds.Min + EPSILON,
            m_WallBounds.Min + EPSILON,
            m_WallBounds.Max - up_offset - EPSILON,
            m_WallBounds.Max - up_offset - EPSILON
        };

        END_VERTICAL_POINTS = new Vector3[]
        {
            START_POINTS[0] + up_offset,
            START_POINTS[1] + up_offset,
            START_POINTS[2] + up_offset,
            START_POINTS[3] + up_offset
        };

        // Each horizontal end point is the start moved the full box length along its face, in that
        // face's direction.
        END_HORIZONTAL_POINTS = new Vector3[]
        {
            START_POINTS[0] + new Vector3(m_WallBounds.Max.X - m_WallBounds.Min.X, 0, 0),
            START_POINTS[1] + new Vector3(0, 0, m_WallBounds.Max.Z - m_WallBounds.Min.Z),
            START_POINTS[2] - new Vector3(m_WallBounds.Max.X - m_WallBounds.Min.X, 0, 0),
            START_POINTS[3] - new Vector3(0, 0, m_WallBounds.Max.Z - m_WallBounds.Min.Z)
        };

        HORIZONTAL_STEP = new Vector3[]
        {
            new Vector3(SPACING, 0, 0),
            new Vector3(0, 0, SPACING),
            new Vector3(-SPACING, 0, 0),
            new Vector3(0, 0, -SPACING)
        };

        HORIZONTAL_LINE_RIGHT_VEC = new Vector3[]
        {
            Vector3.UnitX,
            Vector3.UnitZ,
            Vector3.UnitX,
            Vector3.UnitZ
        };
    }

    public void Draw()
    {
        if (GameModeManager.GetCurrentMode().IsSurvivalMode())
        {
            // Drawn unlit, with zero colour modulation and no texture, as a dark backdrop for the
            // grid.
            for (int i = 0; i < m_WallQuads.Length; i++)
            {
                m_WallQuads[i].SetEnableDefaultLighting(false);

                m_WallQuads[i].SetColourModulation(Vector3.Zero);

                m_WallQuads[i].Draw(null);
            }

            Color col = Color.Green;

            Camera camera = CameraManager.GetCurrentCamera();

            for (int i = 0; i < START_POINTS.Length; i++)
            {
                // The culling box spans the face from its start corner to the top of its
                // horizontal end. A face whose box lies wholly outside the camera frustum is
                // skipped.
                BoundingBox b = MathUtils.GetBoundingBox(START_POINTS[i], new Vector3(END_HORIZONTAL_POINTS[i].X, END_VERTICAL_POINTS[i].Y, END_HORIZONTAL_POINTS[i].Z));
                if (camera.GetFrustum().Contains(b) != ContainmentType.Disjoint)
                {


                    // One line at floor level plus one per full SPACING of height. For example, a
                    // 10-high wall gives 10 / 4 = 2, so 3 lines at heights 0, 4 and 8.
                    int n_steps_vertical = (int)((m_WallBounds.Max.Y - m_WallBounds.Min.Y) / SPACING) + 1;
                    // The X extent sets the line count on walls 0 and 2, the Z extent on walls 1
                    // and 3.
                    int n_steps_horizontal = (int)((m_WallBounds.Max.X - m_WallBounds.Min.X) / SPACING) + 1;


                    Vector3 sp = START_POINTS[i];
                    Vector3 ep = END_VERTICAL_POINTS[i];
                    // The axis the face runs along, passed to the vertical line call to orient its
                    // width.
                    Vector3 right = new Vector3(1, 0, 0);

                    if (i == 1 || i == 3)
                    {
                        right = new Vector3(0, 0, 1);
                        n_steps_horizontal = (int)((m_WallBounds.Max.Z - m_WallBounds.Min.Z) / SPACING) + 1;
                    }

                    for (int k = 0; k < n_steps_horizontal; k++)
                    {


                        // Alpha pulses over time. The phase is offset by face and line index, so
                        // the pulse ripples along the wall rather than every line flashing
                        // together.
                        col.A = (byte)(128.0f + 128.0f * Math.Sin(Time.GetTime() * 1.8f + 0.5f * i + 0.3f * k));


                        Primitives.AddSoftLineDirectlyVertical(sp, ep, right, THICKNESS, col, false);


                        // Both ends move by the face's step, so the next vertical line sits
                        // SPACING further along the face.
                        sp += HORIZONTAL_STEP[i];
                        ep += HORIZONTAL_STEP[i];
                    }


                    // The grid restarts from the face's start corner for the horizontal lines.
                    sp = START_POINTS[i];
                    ep = END_HORIZONTAL_POINTS[i];

                    for (int k = 0; k < n_steps_vertical; k++)
                    {
                        // Same pulse with slightly different phase factors, so horizontal lines do
                        // not peak in step with vertical ones.
                        col.A = (byte)(128.0f + 128.0f * Math.Sin(Time.GetTime() * 1.8f + 0.511f * i + 0.299f * k));

                        Primitives.AddSoftLineVertical(sp, ep, THICKNESS, col, false);

                        // Horizontal lines stack upward from the floor, SPACING apart.
                        sp.Y += SPACING;
                        ep.Y += SPACING;
                    }
                }
            }
        }
        else
        { 

            // Other modes: each quad is lit, tinted by the current light colour and drawn with the
            // shared wall texture.
            for (int i = 0; i < m_WallQuads.Length; i++)
            {
                m_WallQuads[i].SetEnableDefaultLighting(true);
                m_WallQuads[i].SetColourModulation(Lighting.GetLight1Colour());
                m_WallQuads[i].Draw(s_WallTexture);
            }
        }
    }
} // END CLASS
