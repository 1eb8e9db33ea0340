/*
 * Integer debug value stepping by a fixed amount, clamped into min and max after each step, with
 * the change event raised every time.
 */
using System;

public class DebugInt : DebugGenericValue<int>
{
    public DebugInt( string path, int initial_val, int min, int max, int step ) 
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
            // Example: value 8, step 5, max 10 gives 13, which is clamped to 10.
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
