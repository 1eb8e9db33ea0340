/*
 * Float debug value stepping by a fixed amount, clamped into min and max after each step, with the
 * change event raised every time.
 */
using System;

public class DebugFloat : DebugGenericValue<float>
{
    public DebugFloat( string path, float initial_val, float min, float max, float step ) 
        : base( path, initial_val, min, max, step )
    {
    }

    public override void Decrement()
    {
        try
        {
            m_Value -= m_Step;
            if ( m_Value < m_Min )
            {
                m_Value = m_Min;
            }
        }
        catch ( System.Exception )
        {
            m_Value = m_Min;
        }

        OnValueChanged();
    }

    public override void Increment()
    {
        try
        {
            m_Value += m_Step;
            if ( m_Value > m_Max )
            {
                m_Value = m_Max;
            }
        }
        catch ( System.Exception )
        {
            m_Value = m_Max;
        }

        OnValueChanged();
    }
}
