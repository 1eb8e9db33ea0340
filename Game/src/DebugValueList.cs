/*
 * Debug value that cycles through a fixed array of choices. Display names come either from each
 * value's ToString or from a separate array; DebugEnum fills both from an enum. Stepping wraps at
 * both ends and raises the change event every time.
 */
using System.Linq;

public partial class DebugValueList<T> : DebugValue
{
    private int m_Index; 
    private T[] m_Values;
    private string[] m_Names;

    public DebugValueList( string path, T initial_val, T[] values )
        : base( path )
    {
        m_Values = values;
        m_Names = values.Select( a => a.ToString() ).ToArray();
        // If initial_val is not in values, the index stays at its default of 0, the first entry.
        SetValue( initial_val );
    }

    public DebugValueList( string path, T initial_val, T[] values, string[] names )
        : base( path )
    {
        m_Values = values;
        // names must line up with values index for index, because ToString reads it with the same
        // index.
        m_Names = names;
        SetValue( initial_val );
    }

    /// <summary>
    /// Moves to the entry equal to value; a value not in the list leaves the index where it is.
    /// </summary>
    public void SetValue( T value )
    {
        int index = System.Array.IndexOf( m_Values, value );
        if ( index >= 0 )
        {
            m_Index = index;
            OnValueChanged();
        }
    }

    public static implicit operator T( DebugValueList<T> a )
    {
        return a.m_Values[a.m_Index];
    }

    public override string ToString()
    {
        return m_Names[m_Index];
    }

    public override void Decrement()
    {
        if ( m_Index > 0 )
        {
            --m_Index;
        }
        else
        {
            // Wraps downward: with 3 values, index 0 becomes 2.
            m_Index = m_Values.Length - 1;
        }

        OnValueChanged( );
    }

    public override void Increment()
    {
        if ( m_Index < (m_Values.Length - 1) )
        {
            ++m_Index;
        }
        else
        {
            // Wraps upward: with 3 values, index 2 becomes 0.
            m_Index = 0;
        }

        OnValueChanged();
    }
}

public class DebugEnum< T > : DebugValueList< T >
{
    public DebugEnum( string path, T initial_val ) 
        : base( path, initial_val, EnumHelper.GetValues<T>().ToArray(), EnumHelper.GetNames<T>().ToArray())
    {
    }
}
