/*
 * Tracks one gamepad button across frames and turns raw up/down samples into edge presses, with
 * auto-repeat for thumbstick and D-pad directions. Update must be called once per frame with the
 * pad state: it shifts the current state into the previous one, reads the new state, then decides
 * whether this frame counts as a press. WasJustPressed and IsDown read only what the last Update
 * left. SetAsPressed overwrites that state so that a held button does not register as a fresh
 * press.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

public class Button
{
    public Button(Buttons this_button)
    {
        // The direction list is static and is filled by the first Button constructed, so every
        // later instance shares it.
        if (AUTOREPEAT_BUTTONS == null)
        {
            AUTOREPEAT_BUTTONS = new List<int>();
            AUTOREPEAT_BUTTONS.Add((int) Buttons.LeftThumbstickDown);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.LeftThumbstickLeft);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.LeftThumbstickRight);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.LeftThumbstickUp);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.DPadDown);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.DPadLeft);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.DPadRight);
            AUTOREPEAT_BUTTONS.Add((int) Buttons.DPadUp);
        }

        m_ThisButton = this_button;
        m_State = State.Up;
        m_PrevState = State.Up;

        m_AutoRepeatStartTime = 0.0f;
        m_AutoRepeatEffectivePressed = false;
    }

    public Buttons GetButton()
    {
        return m_ThisButton;
    }

    public void SetAsPressed()
    {
        // Setting both states to Down removes the up-to-down edge that WasJustPressed checks, so a
        // button held through this call is not seen as newly pressed until it is released and
        // pressed again.
        m_PrevState = State.Down;
        m_State = State.Down;
    }

    public bool WasJustPressed()
    {
        // For auto-repeat buttons this flag covers the first press as well as each repeat, so the
        // edge check below matters only for the other buttons.
        if (m_AutoRepeatEffectivePressed)
        {
            return true;
        }
        else if (m_State == State.Down && m_PrevState == State.Up)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool IsDown()
    {
        return m_State == State.Down;
    }

    public void Update(GamePadState pad_state)
    {
        // Update time
        float lTime = Time.GetTime();

        // Buffer up old state
        m_PrevState = m_State;

        // Get new state
        if (pad_state.IsButtonDown(m_ThisButton))
        {
            m_State = State.Down;
        }
        else if (pad_state.IsButtonUp(m_ThisButton))
        {
            m_State = State.Up;
        }

        // Check for autorepeat
        m_AutoRepeatEffectivePressed = false;
        // Worked example: a press at t=1.0 counts as a press at 1.0. If the button is held, the
        // next press comes on the first update after 1.5, and after that each press follows the
        // previous one by more than 0.12 s.
        if (AUTOREPEAT_BUTTONS.Contains((int) m_ThisButton))
        {
            if (m_State == State.Down && m_PrevState == State.Up)
            {
                // Newly pressed
                m_AutoRepeatStartTime = lTime;
                // One-shot
                m_AutoRepeatEffectivePressed = true;
                m_AutoRepeatLastEffectivePressTime = lTime;
            }
            else if (m_State == State.Down && lTime > m_AutoRepeatStartTime && lTime > (m_AutoRepeatStartTime + AUTOREPEAT_INITIAL_DELAY) && lTime > (m_AutoRepeatLastEffectivePressTime + AUTOREPEAT_REPEAT_DELAY))
            {
                m_AutoRepeatEffectivePressed = true;
                m_AutoRepeatLastEffectivePressTime = lTime;
            }
        }
    }

    private static float AUTOREPEAT_INITIAL_DELAY = 0.5f;
    private static float AUTOREPEAT_REPEAT_DELAY = 0.12f;

    private enum State
    {
        Up,
        Down
    }

    private Buttons m_ThisButton;
    private State m_State;
    private State m_PrevState;
    private static List<int> AUTOREPEAT_BUTTONS;
    private float m_AutoRepeatStartTime;
    private bool m_AutoRepeatEffectivePressed;
    private float m_AutoRepeatLastEffectivePressTime;
}
