/*
 * Moves a free camera each update from the controlling player's gamepad and the keyboard, editing
 * the inherited m_Transform directly and then letting the base Camera update run. Every turn
 * follows one pattern: save the translation, zero it, multiply by a rotation, then restore it, so
 * the camera turns in place instead of swinging round the world origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;


public class FlyCamera : Camera
{
    /// <summary>
    /// Distance moved per Update at full stick deflection or while a key is held; there is no
    /// frame-time scaling, so speed follows the update rate.
    /// </summary>
    private const float MOVEMENT_SPEED = 0.2f;
    /// <summary>
    /// Radians turned per Update at full right-stick deflection; the arrow keys use a fixed 0.04,
    /// half of this.
    /// </summary>
    private const float TURN_SPEED = 0.08f;

    public FlyCamera()
        : base()
    {

    }

    public override void Update()
    {
        GamePadState currentState = GamePad.GetState(InputManager.GetControllingPlayerIndex());
 
        {
            if (currentState.ThumbSticks.Right.X != 0.0f)
            {
                Vector3 position = m_Transform.Translation;
                m_Transform.Translation = Vector3.Zero;
                // Yaw is about the world up axis, so it never rolls the camera; the stick value is
                // negated so a rightward push turns the same way as the Right key's negative
                // angle.
                m_Transform *= Matrix.CreateFromAxisAngle(Vector3.Up, -currentState.ThumbSticks.Right.X * TURN_SPEED);
                m_Transform.Translation = position;
            }

            if (currentState.ThumbSticks.Right.Y != 0.0f)
            {
                Vector3 position = m_Transform.Translation;
                m_Transform.Translation = Vector3.Zero;
                // Pitch is about the camera's own right axis, read before the multiply; with
                // translation zeroed, only the orientation changes.
                m_Transform *= Matrix.CreateFromAxisAngle(m_Transform.Right, currentState.ThumbSticks.Right.Y * TURN_SPEED);
                m_Transform.Translation = position;
            }

            m_Transform.Translation += m_Transform.Right * MOVEMENT_SPEED * currentState.ThumbSticks.Left.X;
            m_Transform.Translation += m_Transform.Forward * MOVEMENT_SPEED * currentState.ThumbSticks.Left.Y;

            // Down wins when both shoulders are held, since the up branch is an else.
            if (currentState.Buttons.LeftShoulder == ButtonState.Pressed)
            {
                m_Transform.Translation -= m_Transform.Up * MOVEMENT_SPEED;
            }
            else if (currentState.Buttons.RightShoulder == ButtonState.Pressed)
            {
                m_Transform.Translation += m_Transform.Up * MOVEMENT_SPEED;
            }

            KeyboardState keyboardState = Keyboard.GetState();
            if (keyboardState.IsKeyDown(Keys.Left))
            {
                Vector3 position = m_Transform.Translation;
                m_Transform.Translation = Vector3.Zero;
                m_Transform *= Matrix.CreateFromAxisAngle(Vector3.Up, 0.04f);
                m_Transform.Translation = position;
            }
            if (keyboardState.IsKeyDown(Keys.Right))
            {
                Vector3 position = m_Transform.Translation;
                m_Transform.Translation = Vector3.Zero;
                m_Transform *= Matrix.CreateFromAxisAngle(Vector3.Up, -0.04f);
                m_Transform.Translation = position;
            }
            if (keyboardState.IsKeyDown(Keys.Up))
            {
                Vector3 position = m_Transform.Translation;
                m_Transform.Translation = Vector3.Zero;
                m_Transform *= Matrix.CreateFromAxisAngle(m_Transform.Right, 0.04f);
                m_Transform.Translation = position;
            }
            if (keyboardState.IsKeyDown(Keys.Down))
            {
                Vector3 position = m_Transform.Translation;
                m_Transform.Translation = Vector3.Zero;
                m_Transform *= Matrix.CreateFromAxisAngle(m_Transform.Right, -0.04f);
                m_Transform.Translation = position;
            }
            if (keyboardState.IsKeyDown(Keys.A))
            {
                m_Transform.Translation += m_Transform.Right * MOVEMENT_SPEED * -1.0f;
            }
            if (keyboardState.IsKeyDown(Keys.D))
            {
                m_Transform.Translation += m_Transform.Right * MOVEMENT_SPEED * 1.0f;
            }
            if (keyboardState.IsKeyDown(Keys.W))
            {
                m_Transform.Translation += m_Transform.Forward * MOVEMENT_SPEED * 1.0f;
            }
            if (keyboardState.IsKeyDown(Keys.S))
            {
                m_Transform.Translation += m_Transform.Forward * MOVEMENT_SPEED * -1.0f;
            }

            {
                // The base update runs after every input change, so it sees this update's final
                // transform.
                base.Update();
            }
        }
    }
}
