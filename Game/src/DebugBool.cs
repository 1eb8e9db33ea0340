/// <summary>
/// Boolean debug value: Increment sets true, Decrement sets false and Select toggles, each raising
/// the change event; it converts implicitly to bool and prints the bool's text.
/// </summary>
public class DebugBool : DebugValue
{
    private bool    m_Value;

    public DebugBool( string path, bool initial_value )
        : base( path )
    {
        m_Value = initial_value;
    }

    public static implicit operator bool( DebugBool a )
    {
        return a.m_Value;
    }

    public override void Decrement()
    {
        m_Value = false;
        OnValueChanged();
    }
    public override void Increment()
    {
        m_Value = true;
        OnValueChanged();
    }
    public override void Select()
    {
        m_Value = ! m_Value;
        OnValueChanged();
    }

    public override string ToString()
    {
        return m_Value.ToString( );
    }
}
