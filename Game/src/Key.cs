/*
 * Tracks one keyboard key across frames by keeping its current and previous up or down state, so
 * callers can detect a fresh press. Update must run once per frame before WasJustPressed or IsDown
 * are read.
 */
using Microsoft.Xna.Framework.Input;

public class Key
{
    private enum State { Up,Down };
    
    private Keys m_ThisKey;
    private State m_State;
    private State m_PrevState;

    public Key(Keys this_key)
    {
        m_ThisKey = this_key;

        m_State = State.Up;
        m_PrevState = State.Up;
    }

    public bool WasJustPressed()
    {
        if(m_State == State.Down)
        {        
            if(m_PrevState == State.Up)
            {
                return true;
            }
        }
        
        return false;
    }

    public void Clear()
    {
        m_State = State.Up;
        m_PrevState = State.Up;
    }

    public bool IsDown()
    {
        return (m_State == State.Down);
    }

    public void Update(KeyboardState keyboard_state)
    {
        // The state is saved before sampling so WasJustPressed can compare against the previous
        // frame. Calling Update twice in one frame would hide a press.
        m_PrevState = m_State;

        if(keyboard_state.IsKeyDown(m_ThisKey))
        {
            m_State = State.Down;
        }
        else if(keyboard_state.IsKeyUp(m_ThisKey))
        {
            m_State = State.Up;
        }

    }
}
