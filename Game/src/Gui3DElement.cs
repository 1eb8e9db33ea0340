/*
 * Base for 3D GUI elements: Update moves m_Position by m_Velocity scaled by the frame's elapsed
 * time, Draw does nothing, and IsDead reports dead unless a subclass overrides it.
 */
using Microsoft.Xna.Framework;

public class Gui3DElement
{
    protected Vector3 m_Position;
    protected Vector3 m_Velocity;
    protected float m_Opacity;

    public Gui3DElement()
    {
        m_Position = Vector3.Zero;
        m_Velocity = Vector3.Zero;
        m_Opacity = 0.0f;
    }

    public virtual bool Update()
    {
        float fFrametime = Time.GetElapsedTime();
        m_Position += m_Velocity * fFrametime;
        return true;
    }
    
    public virtual void Draw()
    {
    }

    public virtual bool IsDead()
    {
        return true;
    }
}
