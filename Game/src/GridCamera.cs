/*
 * A grid-following orbit camera that looks at a focus cell, taken from the cursor or from an
 * override, from a distance and yaw set by the right thumbstick. Each Update builds a desired
 * transform: it tilts from the focus distance, yaws, backs off along Forward, and adds the focus
 * offset, the cell's world position and the scroll offset. It then blends the current transform
 * toward that target, or absorbs the jump into the scroll offset when asked, and finally runs
 * Camera.Update. An override pins the focus cell and angle and can keep the camera moving while
 * paused.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

/*---------------------------------------------------------------*\
|* GridCamera
|* This class manages the view and projection matrices for a camera that
|* is attached to the game grid.
|* 
\*---------------------------------------------------------------*/
public class GridCamera : Camera
{
    /// <summary>
    /// Reference distance for the tilt: at a focus distance of 10 the camera looks 45° down.
    /// </summary>
    public const float STANDARD_DISTANCE = 10.0f;
    public const float STARTING_DISTANCE = 5.0f;
    /// <summary>
    /// Focus distance is clamped to 1–20 every Update.
    /// </summary>
    private const float MIN_FOCUS_DISTANCE = 1.0f;
    private const float MAX_FOCUS_DISTANCE = 20.0f;

    /// <summary>
    /// The edge-scroll band is 23% of the screen size; scrolling at the very edge moves 0.2 units
    /// per call.
    /// </summary>
    private const float SCROLL_BORDER_PROPORTION = 0.23f;
    private const float SCROLL_BORDER_SPEED = 0.2f;
    private const float SCROLL_MOVE_SPEED = 0.02f;

    private static DebugFloat ZOOM_SPEED = new DebugFloat("Camera/GridCamera/ZoomSpeed", 0.18f, 0f, 10f, 0.1f);
    private static DebugFloat ROTATION_SPEED = new DebugFloat("Camera/GridCamera/RotationSpeed", 0.15f, 0f, 10f, 0.01f);
    /// <summary>
    /// At or below this distance the camera eases back out unless the stick is pushed down.
    /// </summary>
    private static DebugFloat RELAX_DISTANCE = new DebugFloat("Camera/GridCamera/RelaxDistance", 2.5f, 0f, 80f, 0.01f);
    private static DebugFloat RELAX_ZOOM_LERP = new DebugFloat("Camera/GridCamera/RelaxZoomLerp", 0.08f, 0f, 1f, 0.01f);
    /// <summary>
    /// Fraction of the remaining position and orientation gap covered each Update; at 0.2, a target
    /// 10 units away brings the camera 2 units closer this frame.
    /// </summary>
    private static DebugFloat BLEND_LERP = new DebugFloat("Camera/GridCamera/BlendLerp", 0.2f, 0f, 1f, 0.01f);

    private const float KEYBOARD_ROTATION_SPEED = 0.08f;
    private const float MOUSE_ROTATION_SPEED = 0.005f;

    private const float KEYBOARD_ZOOM_SPEED = 0.15f;
    private const float MOUSE_WHEEL_ZOOM_SPEED = 0.015f;
    private const float MOUSE_MOVE_ZOOM_SPEED = 0.015f;

    /// <summary>
    /// Yaw about the world Y axis, in radians.
    /// </summary>
    private float m_Rotation;
    /// <summary>
    /// Divided by the focus distance before use: a 1.5 lift at distance 1, 0.15 at distance 10.
    /// </summary>
    private Vector3 FOCUS_OFFSET = new Vector3(0, 1.5f, 0);

    protected GridPosition m_FocusPosition;
    private float m_FocusDistance = STARTING_DISTANCE;
    private Vector3 LOOK_VECTOR = new Vector3(0.0f, -1.0f, 0.0f);

    // This allows us to fix the the camera focus point.
    protected GridPosition? m_OverrideFocusPosition;
    /// <summary>
    /// Used as the yaw in radians while an override position is set.
    /// </summary>
    protected float m_OverrideFocusAngle;
    protected bool m_OverrideDoUpdateDuringPause = false;

    /// <summary>
    /// World-space translation added to the desired position after the focus cell.
    /// </summary>
    private Vector3 m_ScrollOffset;
    private bool m_SetScrollOffsetNextUpdate = false;
    private float m_LastScrollingClampErrorTime = 0;

    public GridCamera()
    {
        // Starting focus cell until a cursor or override position replaces it.
        m_FocusPosition = new GridPosition(25, 25);
        m_OverrideFocusPosition = null;        

        m_ScrollOffset = Vector3.Zero;
    }

    public void SetOverrideFocusPos(GridPosition grid_position, bool update_during_pause)
    {
        m_OverrideFocusPosition = grid_position;
        m_OverrideDoUpdateDuringPause = update_during_pause;
    }

    public void SetOverrideFocusAngle(float angle)
    {
        m_OverrideFocusAngle = angle;
    }

    public GridPosition? GetOverrideFocusPos()
    {
        return m_OverrideFocusPosition;
    }

    public void ClearOverrideFocusPos()
    {
        m_OverrideFocusPosition = null;
        // Clearing also resets the angle, so the next override starts from 0 unless a new angle is
        // set.
        m_OverrideDoUpdateDuringPause = false;
        m_OverrideFocusAngle = 0.0f;
    }

    public void SetRotation(float rotation)
    {
        m_Rotation = rotation;
    }

    public void SetRotationDegrees(float rotation_degrees)
    {
        m_Rotation = MathHelper.ToRadians(rotation_degrees);
    }

    public void SetFocusDistance(float focus_distance)
    {
        m_FocusDistance = focus_distance;
    }

    public void ClearScrollOffset()
    {
        m_ScrollOffset = Vector3.Zero;
        m_SetScrollOffsetNextUpdate = false;
    }

    /// <summary>
    /// The next Update shifts the scroll offset to cancel the camera's jump instead of moving the
    /// camera.
    /// </summary>
    public void SetScrollOffsetToCompensateMovement(bool update_offset)
    {
        m_SetScrollOffsetNextUpdate = update_offset;
    }

    public override void Update()
    {
        // Returning here also skips Camera.Update, so the view, frustum and light matrices freeze
        // while paused.
        if (Time.IsPaused() && m_OverrideDoUpdateDuringPause == false)
        {
            return;
        }

		GameMode game = GameModeManager.GetCurrentMode();
		if (game == null)
		{
			return;
		}

        // The override wins over the cursor; with neither, the previous focus cell is kept.
        GridPosition? cursor_pos = game.GetCursorPosition();
        if (cursor_pos != null)
            m_FocusPosition = (GridPosition)cursor_pos;
        if(m_OverrideFocusPosition != null)
            m_FocusPosition = (GridPosition)m_OverrideFocusPosition;

        // ROTATION
        GamePadState gamepad_state = GamePad.GetState(InputManager.GetControllingPlayerIndex());

        // ROT - AI TURN
        float rotation = m_Rotation;

        // The override angle is used without changing m_Rotation, and stick turning is ignored;
        // the stored yaw resumes once the override is cleared.
        if (m_OverrideFocusPosition != null)
        {
            // Use camera angle override if it has been specified.
            rotation = m_OverrideFocusAngle;        
        }
        else
        {
            // ROT - Thumbstick
            if (gamepad_state.ThumbSticks.Right.X != 0)
                m_Rotation += -gamepad_state.ThumbSticks.Right.X * ROTATION_SPEED;

            // Copy value to return.
            rotation = m_Rotation;
        }

        bool align_desired_transform_for_relax = true;

        // ZOOM - Thumbstick - WITH FORCED RELAX
        {
            // Pushing the stick up (positive Y) shortens the distance, zooming in.
            if (gamepad_state.ThumbSticks.Right.Y != 0)
                m_FocusDistance += -gamepad_state.ThumbSticks.Right.Y * ZOOM_SPEED;

            m_FocusDistance = MathHelper.Clamp(m_FocusDistance, MIN_FOCUS_DISTANCE, MAX_FOCUS_DISTANCE);

            if (m_FocusDistance <= RELAX_DISTANCE)
            {
                // Includes the neutral stick. The target is Lerp(2.5, 1, Y), so a neutral stick
                // eases back to 2.5 and a full push holds at 1; for example, from distance 1 one
                // step gives 1 + 0.08 × 1.5 = 1.12.
                if (gamepad_state.ThumbSticks.Right.Y >= 0)
                {
                    if (align_desired_transform_for_relax == true)
                    {
                        // relax in prioritation of Y
                        float lerp_to_distance = MathHelper.Lerp(RELAX_DISTANCE, 1.0f, gamepad_state.ThumbSticks.Right.Y);

                        m_FocusDistance = MathHelper.Lerp(m_FocusDistance, lerp_to_distance, RELAX_ZOOM_LERP);
                    }
                }
            }
        }

        Matrix desired_transform = Matrix.Identity;

        Vector3 old_camera_pos = m_Transform.Translation;

        Vector3 look_vector = LOOK_VECTOR;
        // Distance controls the tilt: at d=10 the look is (0,-1,-1), 45° down; at d=5 it is
        // (0,-1,-2), about 27°; at d=20 it is (0,-1,-0.5), about 63°.
        look_vector.Z = look_vector.Y * STANDARD_DISTANCE / m_FocusDistance;
        look_vector.Normalize();
        desired_transform.Forward = look_vector;          // z
        desired_transform.Right = new Vector3(1, 0, 0);   // x
        // Right × Forward with Right fixed at +X gives an Up with positive Y, because Forward
        // points down and toward -Z.
        desired_transform.Up = Vector3.Cross(desired_transform.Right, desired_transform.Forward);   // y

        Matrix rot_matrix = Matrix.CreateRotationY(rotation);
        // Multiplying on the right yaws the whole frame about the world Y axis.
        desired_transform = desired_transform * rot_matrix;

        //focal_pos
        desired_transform.Translation = -desired_transform.Forward * m_FocusDistance;
        //foc_off / focal_dist
        desired_transform.Translation += FOCUS_OFFSET / m_FocusDistance;

        Vector3 worldPos2 = Grid.GetWorldPosition(m_FocusPosition);
        desired_transform.Translation += worldPos2;
        desired_transform.Translation += m_ScrollOffset;

        if (m_SetScrollOffsetNextUpdate == true)
        {
            // The transform is left as is this frame, and the offset moves by the gap, so later
            // desired positions land where the camera already is while the focus cell stays put.
            m_ScrollOffset -= desired_transform.Translation - m_Transform.Translation;
            m_SetScrollOffsetNextUpdate = false;
        }
        else
        {
            Quaternion old_orientation = Quaternion.CreateFromRotationMatrix(m_Transform);
            Quaternion new_orientation = Quaternion.CreateFromRotationMatrix(desired_transform);
            Quaternion blend_orientation = Quaternion.Lerp(old_orientation, new_orientation, BLEND_LERP);
            // Position and orientation blend by the same fraction, so they converge together.
            Vector3 cam_position = Vector3.Lerp(old_camera_pos, desired_transform.Translation, BLEND_LERP);

            m_Transform = Matrix.CreateFromQuaternion(blend_orientation);
            m_Transform.Translation = cam_position;
        }

        // Applies the shake and recomputes the view, frustum, light matrices and focus snapshot
        // from the blended transform.
        base.Update();
    }

    private void UpdateScrolling()
    {
        // Edge scrolling is skipped while the mouse hovers a prompt, the right or middle button is
        // held, or a dialogue is active.
        if (GuiManager.GetMouseComponent().IsOnScreen() == true)
        {
            if (GuiManager.GetPromptComponent().IsMouseOver() == true)
            {
                return;
            }

            if (GuiManager.GetMouseComponent().IsRightButtonDown() == true ||
                GuiManager.GetMouseComponent().IsMiddleButtonDown() == true)
            {
                return;
            }

            if (GuiManager.GetDialogueComponent().IsActive())
            {
                return;
            }


            float scroll_border_width = GraphicsManager.GetScreenWidth() * SCROLL_BORDER_PROPORTION;
            float scroll_border_height = GraphicsManager.GetScreenHeight() * SCROLL_BORDER_PROPORTION;

            Matrix cam_transform = GetTransform();
            Vector3 move_forward = cam_transform.Forward;
            // Forward and Right are flattened onto the ground plane, so scrolling never changes
            // height.
            move_forward.Y = 0.0f;
            move_forward.Normalize();
            Vector3 move_right = GetTransform().Right;
            move_right.Y = 0.0f;
            move_right.Normalize();

            Vector2 mouse_pos = GuiManager.GetMouseComponent().GetPosition();

            if (mouse_pos.X < scroll_border_width)
            {
                // Speed ramps linearly from 0 at the inner edge of the band to 0.2 at the screen
                // edge: on a 1280-wide screen the band is 294.4 px, and mouse X=0 gives 0.2.
                float x_offset = (scroll_border_width - mouse_pos.X) / scroll_border_width * SCROLL_BORDER_SPEED;
                m_ScrollOffset += -move_right * x_offset;
            }
            else if (mouse_pos.X > GraphicsManager.GetScreenWidth() - scroll_border_width)
            {
                // Mirror of the left side: 0 at width minus band, 0.2 at the right screen edge.
                float x_offset = (1.0f - (GraphicsManager.GetScreenWidth() - mouse_pos.X) / scroll_border_width) * SCROLL_BORDER_SPEED;
                m_ScrollOffset += move_right * x_offset;
            }

            if (mouse_pos.Y < scroll_border_height)
            {
                float y_offset = (scroll_border_height - mouse_pos.Y) / scroll_border_height * SCROLL_BORDER_SPEED;
                // The top band moves the offset forward, and the bottom band moves it back.
                m_ScrollOffset += move_forward * y_offset;
            }
            else if (mouse_pos.Y > GraphicsManager.GetScreenHeight() - scroll_border_height)
            {
                float y_offset = (1.0f - (GraphicsManager.GetScreenHeight() - mouse_pos.Y) / scroll_border_height) * SCROLL_BORDER_SPEED;
                m_ScrollOffset += -move_forward * y_offset;
            }

            // A middle click in place or an active override resets the scroll offset entirely.
            if (GuiManager.GetMouseComponent().WasMiddleButtonJustClickedInPlace() || m_OverrideFocusPosition != null)
            {
                m_ScrollOffset = Vector3.Zero;
            }
        }
    }

    private Matrix ClampScrolling(Matrix desired_transform)
    {
        BoundingBox? nav_bounds_nullable = Grid.GetNavigableAreaBounds();
        if (nav_bounds_nullable.HasValue)
        {
            BoundingBox nav_bounds = nav_bounds_nullable.Value;
            //Trying to clamp to cover more general area of the level to make sure we are allways inside of it.
            nav_bounds.Min.Y = 0;
            nav_bounds.Max.Y = 50.0f;
            nav_bounds = MathUtils.ScaleTo(nav_bounds,1.8f);

            Vector3 camera_pos = desired_transform.Translation;
            // Only a position fully outside the box is moved, onto the box via
            // MathUtils.ClampToBoundingBox; positions inside it are returned unchanged.
            if (nav_bounds.Contains(camera_pos) == ContainmentType.Disjoint)
            {
                //exceeding bounds
                desired_transform.Translation = MathUtils.ClampToBoundingBox(camera_pos, nav_bounds);

                if (Time.GetTime() > m_LastScrollingClampErrorTime + 1.0f)
                {
                    m_LastScrollingClampErrorTime = Time.GetTime();
                }
            }
        }

        return desired_transform;
    }
}
