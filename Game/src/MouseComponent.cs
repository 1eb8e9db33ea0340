/*
 * Reads the mouse each frame while the game window is active and keeps the latest two states.
 * Movement is the difference between those two states, IsOnScreen checks the latest position
 * against the unscaled screen size, and DrawCustom draws the pointer texture at that position.
 * Update must run before these are queried, because they all read m_CurrentState and
 * m_PreviousState as Update last left them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Miasma;

public class MouseComponent : GuiComponent
{
	/// <summary>
	/// The sprite is drawn this far up and left of the cursor and is scaled to 32 by 32 pixels.
	/// </summary>
	private static Vector2		s_MousePointerOffset			= new Vector2(9.0f, 4.0f);
	private static Vector2		s_MouseSize						= new Vector2(32.0f, 32.0f);

	private Texture2D m_Pointer;
	private MouseState m_CurrentState;
	private MouseState m_PreviousState;
	private int m_LastMiddleClickPosX;
	private int m_LastMiddleClickPosY;
	private int m_LastRightClickPosX;
	private int m_LastRightClickPosY;

	public MouseComponent() : base()
	{
		m_Pointer = null;
		// Needs if the mouse events happen before the first update
		m_CurrentState = new MouseState();
		// A default MouseState has X and Y at 0, so GetMovement gives zero until two real reads
		// exist.
		m_PreviousState = new MouseState();
		m_LastMiddleClickPosX = 0;
		m_LastMiddleClickPosY = 0;
	}

	public override void LoadContent(ContentManager content)
	{
        
	}

	public Vector2 GetPosition()
	{
        return Vector2.Zero;
	}

    public bool IsOnScreen()
    {
        // Bounds are inclusive and unscaled: x = 0 or x equal to the screen width counts as on
        // screen, and x = -1 does not.
        if (m_CurrentState.X >= 0 && m_CurrentState.Y >= 0 &&
            m_CurrentState.X <= GraphicsManager.GetScreenWidthNoScaling() && m_CurrentState.Y <= GraphicsManager.GetScreenHeightNoScaling())
            return true;
        return false;
    }

	public Vector2 GetPositionUnscaled()
	{
		return Vector2.Zero;
	}

	public bool IsOver( TALDEVANClickableBounds bounds )
	{
		return false;
	}
	public bool HasLeftClicked(TALDEVANClickableBounds bounds)
	{
        return false;
	}

	public Vector2 GetMovement()
	{
		// For example, a previous state at (100, 50) and a current one at (103, 48) give (3, -2).
		return new Vector2( ( (float)m_CurrentState.X - (float)m_PreviousState.X ),
							( (float)m_CurrentState.Y - (float)m_PreviousState.Y ) );
	}

	public bool IsLeftButtonDown()
	{
        return false;
	}

	public bool IsRightButtonDown()
	{
		return false;
	}

	public bool IsMiddleButtonDown()
	{
		return false;
	}

	public bool WasLeftButtonJustClicked()
	{
		return false;
	}

	public bool WasRightButtonJustClicked()
	{
		return false;
	}
	public bool WasRightButtonJustClickedInPlace()
	{
		return false;
	}

	public bool WasMiddleButtonJustClicked()
	{
		return false;
	}
	public bool WasMiddleButtonJustClickedInPlace()
	{
		return false;
	}

	public bool WasMouseWheelWheeledUp()
	{
		return false;
	}
	public bool WasMouseWheelWheeledDown()
	{
		return false;
	}
	public int GetMouseWheelDelta()
	{
        return 0;
	}

	public override void Update()
	{
		// While the window is inactive neither state is refreshed, so every query keeps the values
		// from the last active frame.
		if( MiasmaGame.s_Instance.IsActive )
		{
			// The copy must come before the new read; otherwise both fields would hold the same
			// state and the movement would always be zero.
			m_PreviousState = m_CurrentState;
			m_CurrentState = Mouse.GetState();
			if( WasRightButtonJustClicked() )
			{
				m_LastRightClickPosX = m_CurrentState.X;
				m_LastRightClickPosY = m_CurrentState.Y;
			}
			if( WasMiddleButtonJustClicked() )
			{
				m_LastMiddleClickPosX = m_CurrentState.X;
				m_LastMiddleClickPosY = m_CurrentState.Y;
			}
		}
	}

	public override void Draw()
	{
	}

	public void DrawCustom()
	{
		int mouse_offset_x = (int)s_MousePointerOffset.X;
		int mouse_offset_y = (int)s_MousePointerOffset.Y;
		// The rectangle is moved so that the point 9 pixels right and 4 down inside the sprite
		// sits on the cursor; for a cursor at (100, 100) the sprite's top-left is (91, 96).
		Rectangle customMouseRect = new Rectangle(	m_CurrentState.X - mouse_offset_x,
													m_CurrentState.Y - mouse_offset_y,
													(int)s_MouseSize.X,
													(int)s_MouseSize.Y );
		// This opens and closes its own sprite batch, so it must be called outside any other Begin
		// and End pair, since XNA throws on a nested Begin.
		GraphicsManager.GetSpriteBatch().Begin();
		GraphicsManager.GetSpriteBatch().Draw( m_Pointer, customMouseRect, Color.White );
		GraphicsManager.GetSpriteBatch().End();
	}
}
