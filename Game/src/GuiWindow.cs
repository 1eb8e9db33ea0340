/*
 * A bordered window that grows out of its centre point and fades in as animation progress rises.
 * Textures and border sizes are static, loaded by Init and shared by all instances.
 * SetAnimationProgression, called directly or through LerpToAnimationProgression, recomputes
 * alpha, the scaled size and the top-left corner. Draw and GetBounds then read those values, and
 * Draw queues nothing while eased progress is zero or below.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class GuiWindow
{
    public GuiWindow()
    {
        m_AnimationProgression = 0.0f;
        m_SmoothedProgression = 0.0f;
        m_Pos = Vector2.Zero;
        m_WidthHeight = Vector2.Zero;
    }
    public void SetPositionCentre(Vector2 position)
    {
        m_Pos = position;
    }

    public Vector2 GetSize()
    {
        return m_WidthHeight;
    }

    public void SetSize(Vector2 size)
    {
        m_WidthHeight = size;
    }

    /// <summary>
    /// Adds both corner border sizes to the content size. These are zero until Init has run.
    /// </summary>
    public void SetSizeInner(Vector2 size)
    {
        m_WidthHeight = size + s_TopLeftBorder + s_BottomRightBorder;
    }
    /// <summary>
    /// Pairs the animated, scaled top-left with the full unscaled size, so while the window grows
    /// the bounds reach past the drawn panel.
    /// </summary>
    public TALDEVANClickableBounds GetBounds()
    {
        return new TALDEVANClickableBounds(GetTopLeftPosition(), GetSize());
    }
    public Vector2 GetTopLeftPosition()
    {
        return m_StartPos;
    }

    public virtual void SetAnimationProgression(float animation_progression)
    {
        m_AnimationProgression = animation_progression;
        m_SmoothedProgression = MathUtils.GetBackOutProgression(m_AnimationProgression);
        // Alpha follows the raw progress, while the size uses the eased value.
        m_Colour = new Color(1.0f,1.0f,1.0f,m_AnimationProgression);
        // For example, size (200,100) at eased 0.5 gives (100,50).
        m_ScaledSize = m_WidthHeight * m_SmoothedProgression;

        // Centre is the scaled size minus the borders, clamped to zero, so early in the grow only
        // the corners show, drawn at full size.
        m_CentreScaledSize = m_ScaledSize - (s_TopLeftBorder + s_BottomRightBorder);
        m_CentreScaledSize.X = Math.Max(m_CentreScaledSize.X, 0);
        m_CentreScaledSize.Y = Math.Max(m_CentreScaledSize.Y, 0);
        // Centres the panel on m_Pos and floors the corner to whole pixels; m_Pos itself never
        // moves.
        m_StartPos = m_Pos - m_CentreScaledSize * 0.5f - s_TopLeftBorder;


        m_StartPos.X = (float)Math.Floor(m_StartPos.X);
        m_StartPos.Y = (float)Math.Floor(m_StartPos.Y);
        m_EndPos = m_StartPos + s_TopLeftBorder + m_CentreScaledSize + s_BottomRightBorder;
    }

    public float GetAnimationProgression()
    {
        return m_AnimationProgression;
    }

    public void LerpToAnimationProgression(float progression)
    {
        // Closes 20% of the gap per call: 0 toward 1 gives 0.2, then 0.36, then 0.488.
        float new_progression = MathHelper.Lerp(m_AnimationProgression, progression, PROGRESSION_LERP);
        SetAnimationProgression(new_progression);
    }

    public virtual void Draw()
    {
        // The nine bars place fixed-size corners and stretch the edges and centre to
        // m_CentreScaledSize.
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
            Primitives2D.AddBar(m_StartPos + new Vector2(s_TopLeftBorder.X, 0), new Vector2(m_CentreScaledSize.X, s_TopLeftBorder.Y), m_Colour, s_Top);

            //2. Top Right
            Primitives2D.AddBar(m_StartPos + new Vector2(s_TopLeftBorder.X + m_CentreScaledSize.X, 0), s_TopRightBorder, m_Colour, s_TopRight);

            //3. Left
            Primitives2D.AddBar(m_StartPos + new Vector2(0,s_TopLeftBorder.Y), new Vector2(s_TopLeftBorder.X, m_CentreScaledSize.Y), m_Colour, s_Left);

            //4. Centre
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder, m_CentreScaledSize, m_Colour, s_Centre);

            //5. Right
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder + new Vector2(m_CentreScaledSize.X,0), new Vector2(s_TopRightBorder.X,m_CentreScaledSize.Y), m_Colour, s_Right);

            //6. Bottom Left. 
            Primitives2D.AddBar(m_StartPos + new Vector2(0,s_TopLeftBorder.Y + m_CentreScaledSize.Y), s_BottomLeftBorder, m_Colour, s_BottomLeft);

            //7 Bottom Mid.
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder + new Vector2(0,m_CentreScaledSize.Y), new Vector2(m_CentreScaledSize.X, s_BottomRightBorder.Y), m_Colour, s_Bottom);

            //8 Bottom Right.
            Primitives2D.AddBar(m_StartPos + s_TopLeftBorder + m_CentreScaledSize, s_BottomRightBorder, m_Colour, s_BottomRight);
        }
    }

    /// <summary>
    /// Call before sizing or drawing any window; border sizes are the corner textures' pixel
    /// dimensions.
    /// </summary>
    public static void Init(ContentManager content)
    {
        s_TopLeft = content.Load<Texture2D>("Gui\\Window\\Window_TL");
        s_Top = content.Load<Texture2D>("Gui\\Window\\Window_T");
        s_TopRight = content.Load<Texture2D>("Gui\\Window\\Window_TR");

        s_Left = content.Load<Texture2D>("Gui\\Window\\Window_L");
        s_Centre = content.Load<Texture2D>("Gui\\Window\\Window_C");
        s_Right = content.Load<Texture2D>("Gui\\Window\\Window_R");

        s_BottomLeft = content.Load<Texture2D>("Gui\\Window\\Window_BL");
        s_Bottom = content.Load<Texture2D>("Gui\\Window\\Window_B");
        s_BottomRight = content.Load<Texture2D>("Gui\\Window\\Window_BR");

        s_TopLeftBorder = new Vector2(s_TopLeft.Width, s_TopLeft.Height);
        s_TopRightBorder = new Vector2(s_TopRight.Width, s_TopRight.Height);

        s_BottomLeftBorder = new Vector2(s_BottomLeft.Width, s_BottomLeft.Height);
        s_BottomRightBorder = new Vector2(s_BottomRight.Width, s_BottomRight.Height);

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

    const float PROGRESSION_LERP = 0.2f;
    private float m_AnimationProgression;
    private float m_SmoothedProgression;
    private Vector2 m_Pos;
    private Vector2 m_WidthHeight;
    private Color m_Colour;

    private Vector2 m_ScaledSize;
    private Vector2 m_CentreScaledSize;
    private Vector2 m_StartPos;
    private Vector2 m_EndPos;
}
