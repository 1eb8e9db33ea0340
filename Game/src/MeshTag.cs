/*
 * Holds a mesh's axis-aligned bounds; m_FoundMinMax stays false, and the box stays default, until
 * SetMinMaxBounds stores real corners.
 */
using Microsoft.Xna.Framework;

/********************************************************************/
// Mesh Tag.
/********************************************************************/
public class MeshTag
{
    public Vector3 m_MinBound, m_MaxBound;
    public bool m_FoundMinMax;
    public BoundingBox m_BoundingBox;

    public MeshTag()
    {
        m_MinBound = Vector3.Zero;
        m_MaxBound = Vector3.Zero;
        m_FoundMinMax = false;
        m_BoundingBox = new BoundingBox();
    }

    public void SetMinMaxBounds(Vector3 min, Vector3 max)
    {
        m_FoundMinMax = true;
        m_MinBound = min;
        m_MaxBound = max;
        // The box is rebuilt from the given corners with no check, so min must hold the smaller
        // values.
        m_BoundingBox = new BoundingBox(m_MinBound, m_MaxBound);
    }
}
