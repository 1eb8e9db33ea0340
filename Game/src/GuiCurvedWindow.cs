/*
 * A bordered window panel that slides in horizontally from the left or right screen edge, with a
 * side bar and a line that links it to that edge. Textures and border sizes are static, loaded
 * once by Init, and shared by all instances; Init must run before sizing or layout, since both
 * read the border sizes. Callers set the side, the target centre and the size, then call
 * SetAnimationProgression or LerpToAnimationProgression each frame. That call computes the eased
 * position, the colour and the derived corner and centre sizes, which Draw and the bounds getters
 * only read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class GuiCurvedWindow
{
    /// <summary>
    /// Only Left takes the left-edge path in SetAnimationProgression; None slides in from the right
    /// like Right. In Draw, None draws no side bar.
    /// </summary>
    public enum AttachSide
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    public GuiCurvedWindow()
    {
        m_AttachSide = AttachSide.Left;
        m_AnimationProgression = 0.0f;
        m_SmoothedProgression = 0.0f;
        m_Pos = Vector2.Zero;
        m_CurrentPos = Vector2.Zero;
        m_WidthHeight = Vector2.Zero;
        m_GreyedOut = false;
    }

    public void SetAttachSide(AttachSide side)
    {
        m_AttachSide = side;
    }

    public void SetPositionCentre(Vector2 position)
    {
        m_Pos = position;
    }

    public void SetSize(Vector2 size)
    {
        m_WidthHeight = size;
    }

    public Vector2 GetSize()
    {
        return m_WidthHeight;
    }

    /// <summary>
    /// Adds the top-left and bottom-right border sizes to the content size, so inner (100,50) with
    /// 16x16 corners gives (132,82). The border sizes are zero until Init has run.
    /// </summary>
    public void SetSizeInner(Vector2 size)
    {
        m_WidthHeight = size + s_TopLeftBorder + s_BottomRightBorder;
    }
    /// <summary>
    /// The corner is the animated top-left from the last SetAnimationProgression call, so the
    /// bounds move with the slide; the size is the full m_WidthHeight.
    /// </summary>
    public TALDEVANClickableBounds GetBounds()
    {
        return new TALDEVANClickableBounds(GetTopLeftPosition(), GetSize());
    }
    public Vector2 GetTopLeftPosition()
    {
        return m_StartPos;
    }
    /// <summary>
    /// Start of the content area, just inside the top-left border.
    /// </summary>
    public Vector2 GetInnerLeftCorner()
    {
        return m_StartPos + s_TopLeftBorder;
    }
    /// <summary>
    /// Far corner of the content area in both X and Y, using the clamped centre size.
    /// </summary>
    public Vector2 GetInnerRightCorner()
    {
        return m_StartPos + s_TopLeftBorder + m_CentreSize;
    }
    public virtual void SetGreyedOut(bool greyed_out)
    {
        m_GreyedOut = greyed_out;
    }

    public virtual void SetAnimationProgression(float animation_progression)
    {
        m_AnimationProgression = animation_progression;
        // The eased value, not the raw one, drives the position and Draw's visibility test.
        m_SmoothedProgression = MathUtils.GetBackOutProgression(m_AnimationProgression);
        m_Colour = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        if (m_GreyedOut)
        {
            m_Colour = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        }

        // Start point of the slide. For Left, the centre sits half a width left of X 0, so the
        // right edge touches the screen edge. Any other side puts it half a width past the screen
        // width. Y stays at the target, so the motion is horizontal only.
        Vector2 offscreen_pos = Vector2.Zero;
        if(m_AttachSide == AttachSide.Left)
        {
            offscreen_pos = new Vector2(-(m_WidthHeight.X / 2), m_Pos.Y);
        }
        else
        {
            offscreen_pos = new Vector2(GraphicsManager.GetScreenWidth() + (m_WidthHeight.X / 2), m_Pos.Y);
        }

        // Linear blend by eased progress: offscreen X -100, target X 300 and eased 0.5 give X 100.
        m_CurrentPos = offscreen_pos + ((m_Pos - offscreen_pos) * m_SmoothedProgression);
        // The centre is the full size minus the borders, clamped to zero, so a window smaller than
        // its borders draws corners but no negative-size bars.
        m_CentreSize = m_WidthHeight - (s_TopLeftBorder + s_BottomRightBorder);
        m_CentreSize.X = Math.Max(m_CentreSize.X, 0);
        m_CentreSize.Y = Math.Max(m_CentreSize.Y, 0);
        // Top-left is the current centre minus half the centre size minus the top-left border,
        // floored to whole pixels. For example, (200.6,100) with centre (100,50) and border
        // (16,16) gives (134.6,59), which floors to (134,59).
        m_StartPos = m_CurrentPos - m_CentreSize * 0.5f - s_TopLeftBorder;
        m_StartPos.X = (float)Math.Floor(m_StartPos.X);
        m_StartPos.Y = (float)Math.Floor(m_StartPos.Y);
        m_EndPos = m_StartPos + s_TopLeftBorder + m_CentreSize + s_BottomRightBorder;
    }

    public float GetAnimationProgression()
    {
        return m_AnimationProgression;
    }

    /// <summary>
    /// Each call closes 20% of the remaining gap, so going from 0 toward 1 gives 0.2, 0.36, 0.488
    /// and so on, approaching the target without landing on it.
    /// </summary>
    public void LerpToAnimationProgression(float progression)
    {
        float new_progression = MathHelper.Lerp(m_AnimationProgression, progression, PROGRESSION_LERP);
        SetAnimationProgression(new_progression);
    }

    public virtual void Draw()
    {

        // Nothing is queued while eased progress is zero or below. The nine bars place fixed-size
        // corners from the texture sizes, with edges and centre stretched to m_CentreSize.
        if (m_SmoothedProgression > 0.0f)
        {
            //
            //  [TL][  T  ][TR]
            //  [L ][  C  ][R ]
            //  [BL][  B  ][BR]
            //
            //

            //0. Top Left
            Primitives2D.AddBar(m_StartPos, s_TopLeftBorder, m_Colour, s_TopLeft);

            //1. Top Mid.
            Primitives2D.AddBar(m_StartPos + new Vector2(s_TopLeftBorder.X, 0), new Vector2(m_CentreSize.X, s_TopLeftBorder.Y), m_Colour, s_Top);

            //2. Top Right
            Primitives2D.AddBar(m_StartPos + new Vector2(s_TopLeftBorder.X + m_CentreSize.X, 0), s_TopRightBorder, m_Colour, s_TopRight);

            //3. Left
            Primitives2D.AddBar(m_StartPos + new Vector2(0, s_TopLeftBorder.Y), new Vector2(s_TopLeftBorder.X, m_CentreSize.Y), m_Colour, s_Left);

            //4. Centre
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder, m_CentreSize, m_Colour, s_Centre);

            //5. Right
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder + new Vector2(m_CentreSize.X, 0), new Vector2(s_TopRightBorder.X, m_CentreSize.Y), m_Colour, s_Right);

            //6. Bottom Left. 
            Primitives2D.AddBar(m_StartPos + new Vector2(0, s_TopLeftBorder.Y + m_CentreSize.Y), s_BottomLeftBorder, m_Colour, s_BottomLeft);

            //7 Bottom Mid.
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder + new Vector2(0, m_CentreSize.Y), new Vector2(m_CentreSize.X, s_BottomRightBorder.Y), m_Colour, s_Bottom);

            //8 Bottom Right.
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder + m_CentreSize, s_BottomRightBorder, m_Colour, s_BottomRight);

            //Attach side.
            float mid_size = (m_WidthHeight.Y - (s_SideBarTopLeftBorder.Y + s_SideBarBottomLeftBorder.Y)) + (2.0f * SIDEBAR_OFFSET_Y);
            // Side bar middle height is the window height minus both cap heights, plus
            // SIDEBAR_OFFSET_Y above and below, floored at 14. For example, height 200 with
            // 20-pixel caps gives 200-40+14=174.
            mid_size = Math.Max(mid_size, 2.0f * SIDEBAR_OFFSET_Y);

            if (m_AttachSide == AttachSide.Left)
            {
                // The left bar sits 13 pixels left of and 7 above the window's top-left.
                Vector2 side_attach_pos = m_StartPos - new Vector2(SIDEBAR_LEFT_OFFSET_X,SIDEBAR_OFFSET_Y);

                float window_line_height = s_WindowLine.Height;
                float window_line_height_half = window_line_height / 2.0f;
                // The line runs from screen X 0 to the bar's X plus 10. Its top is the bar's top,
                // plus the top cap, plus half the middle height, minus half the line height, which
                // centres it on the bar's middle section.
                Primitives2D.AddBar(new Vector2(0.0f,side_attach_pos.Y + s_SideBarTopLeftBorder.Y + (mid_size / 2.0f) - window_line_height_half), 
                                    new Vector2(side_attach_pos.X + WINDOWLINE_LEFT_OFFSET_X,window_line_height),
                                    m_Colour, s_WindowLine);

                // Top cap, stretched middle of height mid_size, then bottom cap, stacked downward;
                // the middle takes the top cap's width.
                Primitives2D.AddBar(side_attach_pos, s_SideBarTopLeftBorder, m_Colour, s_SideBarTopLeft);
                Primitives2D.AddBar(side_attach_pos + new Vector2(0.0f, s_SideBarTopLeftBorder.Y), new Vector2(s_SideBarTopLeftBorder.X, mid_size), m_Colour, s_SideBarMidLeft);
                Primitives2D.AddBar(side_attach_pos + new Vector2(0.0f, s_SideBarTopLeftBorder.Y + mid_size), s_SideBarBottomLeftBorder, m_Colour, s_SideBarBottomLeft);
            }
            if (m_AttachSide == AttachSide.Right)
            {
                // The right bar's X is the window's right edge (start plus full width) minus 45,
                // with the same 7-pixel rise.
                Vector2 side_attach_pos = m_StartPos + new Vector2(m_WidthHeight.X,0.0f) - new Vector2(SIDEBAR_RIGHT_OFFSET_X, SIDEBAR_OFFSET_Y);


                float window_line_height = s_WindowLine.Height;
                float window_line_height_half = window_line_height / 2.0f;
                // The line starts 50 right of the bar and its width is the screen width minus that
                // start, so it ends at the right screen edge.
                Primitives2D.AddBar(new Vector2(side_attach_pos.X + WINDOWLINE_RIGHT_OFFSET_X, side_attach_pos.Y + s_SideBarTopLeftBorder.Y + (mid_size / 2.0f) - window_line_height_half), 
                                    new Vector2(GraphicsManager.GetScreenWidth() - (side_attach_pos.X + WINDOWLINE_RIGHT_OFFSET_X),window_line_height),
                                    m_Colour,s_WindowLine);

                // The right-hand caps are sized from the left-hand cap textures' dimensions.
                Primitives2D.AddBar(side_attach_pos, s_SideBarTopLeftBorder, m_Colour, s_SideBarTopRight);
                Primitives2D.AddBar(side_attach_pos + new Vector2(0.0f, s_SideBarTopLeftBorder.Y), new Vector2(s_SideBarTopLeftBorder.X, mid_size), m_Colour, s_SideBarMidRight);
                Primitives2D.AddBar(side_attach_pos + new Vector2(0.0f, s_SideBarTopLeftBorder.Y + mid_size), s_SideBarBottomLeftBorder, m_Colour, s_SideBarBottomRight);
            }

        }
    }

    /// <summary>
    /// Loads every texture and caches each border size as its corner texture's pixel dimensions.
    /// These statics are shared by all instances.
    /// </summary>
    public static void Init(Microsoft.Xna.Framework.Content.ContentManager content)
    {
        s_TopLeft = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_TL");
        s_Top = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_T");
        s_TopRight = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_TR");

        s_Left = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_L");
        s_Centre = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_C");
        s_Right = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_R");

        s_BottomLeft = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_BL");
        s_Bottom = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_B");
        s_BottomRight = content.Load<Texture2D>("Gui\\CurvedWindow\\CurvedWindow_BR");

        s_TopLeftBorder = new Vector2(s_TopLeft.Width, s_TopLeft.Height);
        s_TopRightBorder = new Vector2(s_TopRight.Width, s_TopRight.Height);

        s_BottomLeftBorder = new Vector2(s_BottomLeft.Width, s_BottomLeft.Height);
        s_BottomRightBorder = new Vector2(s_BottomRight.Width, s_BottomRight.Height);

        s_WindowLine = content.Load<Texture2D>("Gui\\WindowLine");

        s_SideBarTopLeft = content.Load<Texture2D>("Gui\\SideBar_TL");
        s_SideBarMidLeft = content.Load<Texture2D>("Gui\\SideBar_ML");
        s_SideBarBottomLeft = content.Load<Texture2D>("Gui\\SideBar_BL");

        s_SideBarTopRight = content.Load<Texture2D>("Gui\\SideBar_TR");
        s_SideBarMidRight = content.Load<Texture2D>("Gui\\SideBar_MR");
        s_SideBarBottomRight = content.Load<Texture2D>("Gui\\SideBar_BR");

        // The side bar cap sizes set the vertical layout of the bar in Draw.
        s_SideBarTopLeftBorder = new Vector2(s_SideBarTopLeft.Width, s_SideBarTopLeft.Height);
        s_SideBarBottomLeftBorder = new Vector2(s_SideBarBottomLeft.Width, s_SideBarBottomLeft.Height);
    }

    static Texture2D s_TopLeft = null;
    static Texture2D s_Top = null;
    static Texture2D s_TopRight = null;

    static Texture2D s_Left = null;
    static Texture2D s_Centre = null;
    static Texture2D s_Right = null;

    static Texture2D s_BottomLeft = null;
    static Texture2D s_Bottom = null;
    static Texture2D s_BottomRight = null;

    static Vector2 s_TopLeftBorder = Vector2.Zero;
    static Vector2 s_TopRightBorder = Vector2.Zero;
    static Vector2 s_BottomLeftBorder = Vector2.Zero;
    static Vector2 s_BottomRightBorder = Vector2.Zero;

    static Texture2D s_WindowLine = null;

    static Texture2D s_SideBarTopLeft = null;
    static Texture2D s_SideBarMidLeft = null;
    static Texture2D s_SideBarBottomLeft = null;

    static Texture2D s_SideBarTopRight = null;
    static Texture2D s_SideBarMidRight = null;
    static Texture2D s_SideBarBottomRight = null;

    static Vector2 s_SideBarTopLeftBorder = Vector2.Zero;
    static Vector2 s_SideBarBottomLeftBorder = Vector2.Zero;

    /// <summary>
    /// Pixel offsets that place the side bar and the window line relative to the panel.
    /// </summary>
    static float SIDEBAR_LEFT_OFFSET_X = 13.0f;
    static float SIDEBAR_RIGHT_OFFSET_X = 45.0f;
    static float SIDEBAR_OFFSET_Y = 7;

    static float WINDOWLINE_LEFT_OFFSET_X = 10.0f;
    static float WINDOWLINE_RIGHT_OFFSET_X = 50.0f;

    /// <summary>
    /// Fraction of the remaining distance covered per LerpToAnimationProgression call.
    /// </summary>
    const float PROGRESSION_LERP = 0.2f;
    private AttachSide m_AttachSide;
    private float m_AnimationProgression;
    private float m_SmoothedProgression;
    /// <summary>
    /// Target centre, reached when eased progress is 1.
    /// </summary>
    private Vector2 m_Pos;
    private Vector2 m_WidthHeight;
    /// <summary>
    /// Centre for the current frame, interpolated between the offscreen start and m_Pos.
    /// </summary>
    private Vector2 m_CurrentPos;
    private Color m_Colour;

    /// <summary>
    /// These are recomputed by each SetAnimationProgression call and read by Draw and the corner
    /// getters.
    /// </summary>
    private Vector2 m_CentreSize;
    private Vector2 m_StartPos;
    private Vector2 m_EndPos;

    private bool m_GreyedOut;
}
