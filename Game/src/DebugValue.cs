/*
 * Base for tweakable debug values: each instance is added to a shared list when it is built,
 * exposes its path and step hooks that do nothing by default, and lets subclasses raise a change
 * event.
 */
using System.Collections.Generic;

public abstract class DebugValue
{
    public delegate void ValueChangedHandler( DebugValue val );
    public event ValueChangedHandler ValueChanged;

    /// <summary>
    /// Every constructed value is appended here; this class never removes entries.
    /// </summary>
    public static List<DebugValue> s_NewDebugValues = new List<DebugValue>();

    protected string m_Path = "";

    protected DebugValue( string path )
    {
        m_Path = path;

        s_NewDebugValues.Add( this );
    }

    public string Path
    {
        get
        {
            return m_Path;
        }
    }

    public virtual void Decrement() { }
    public virtual void Increment() { }
    public virtual void Select() { }
 
    protected void OnValueChanged()
    {
        if ( ValueChanged != null )
        {
            ValueChanged( this );
        }
    }
}
