using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/** Class to accelerate ray testing to a mesh */
public class ModelVertexWrapper
{
    private Vector3[] m_Vertices;

    public ModelVertexWrapper( Model model )
    {
        // Expects a ModelTag on the model; if the tag is another type, lTag is null and this
        // throws.
        ModelTag lTag = model.Tag as ModelTag;
        m_Vertices = lTag.GetVertices();
    }

    /** Do a ray test against this model.  Transform is used to convert to and from model space to world space */
    public bool CheckCollision( Vector3 start, Vector3 end, Matrix transform, ref Vector3 intersection_point )
    {
        if ( m_Vertices == null )
        {
            intersection_point = Vector3.Zero;
            return false;
        }

        intersection_point = Vector3.Zero;

        // The ray is moved into model space rather than transforming every vertex, so only two
        // points are transformed per test.
        Matrix lInverseTransform = Matrix.Invert( transform );

        // The hit depth is a distance along this unit direction, measured in model space, and it
        // becomes world space only after the point is transformed back.
        Ray lRay = new Ray( start, Vector3.Normalize( end - start ) );

        // Convert to model space
        lRay.Position = Vector3.Transform( lRay.Position, lInverseTransform );
        lRay.Direction = Vector3.TransformNormal( lRay.Direction, lInverseTransform );

        float? lIntersectDepth = null;

        // Keeps the nearest hit over all triangles, so the point returned is the first surface the
        // ray meets.
        for ( int i = 0; i < m_Vertices.Length; i += 3 )
        {
            float? lTriHit;
            MathUtils.RayIntersectsTriangle( ref lRay, ref m_Vertices[ i ], ref m_Vertices[ i + 1 ], ref m_Vertices[ i + 2 ], out lTriHit );

            if ( lTriHit != null && ( lIntersectDepth == null || lTriHit < lIntersectDepth ) )
            {
                lIntersectDepth = lTriHit;
            }
        }

        if ( lIntersectDepth != null )
        {
            intersection_point = lRay.Position + lRay.Direction * lIntersectDepth.Value;

            // Convert back to world space
            intersection_point = Vector3.Transform( intersection_point, transform );

            return true;
        }

        return false;
    }
}
