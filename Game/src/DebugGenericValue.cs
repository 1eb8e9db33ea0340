/// <summary>
/// Base for ranged debug values that stores the value, bounds and step for subclasses to apply; it
/// converts implicitly to T.
/// </summary>
public abstract class DebugGenericValue<T> : DebugValue
{
    protected T m_Value;
    protected T m_Min;
    protected T m_Max;

    protected T m_Step;

    public DebugGenericValue( string path, T initial_val, T min, T max, T step )
        : base( path )
    {
        m_Value = initial_val;
        m_Min = min;
        m_Max = max;
        m_Step = step;
    }

    public static implicit operator T( DebugGenericValue<T> a )
    {
        return a.m_Value;
    }

    /// <summary>
    /// Neither clamps to the bounds nor raises the change event.
    /// </summary>
    public virtual void SetValue( T value )
    {
        m_Value = value;
    }

    public override string ToString()
    {
        return m_Value.ToString();
    }
}
