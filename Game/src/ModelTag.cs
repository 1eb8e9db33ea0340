/*
 * Stores per-model data with a get/set pair for each field: a copied array of vertex positions, a
 * mesh-visibility flag and two specular settings, which start at 0.5 and 16.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

/********************************************************************/
// Model Tag.
/********************************************************************/
public class ModelTag
{
    public Vector3[] m_Vertices;
    public bool m_CheckMeshVisibility;
    public float m_NonMappedSpecular;
    public float m_SpecularPower;
    public const float DEFAULT_NON_MAPPED_SPECULAR = 0.5f;
    public const float DEFAULT_SPECULAR_POWER = 16.0f;
    
    public ModelTag()
    {
        // Stays null until SetVertices runs, so GetVertices may return null.
        m_Vertices = null;
        m_CheckMeshVisibility = false;
        m_NonMappedSpecular = DEFAULT_NON_MAPPED_SPECULAR;
        m_SpecularPower = DEFAULT_SPECULAR_POWER;
    }
    
    public void SetVertices(List<Vector3> vertices)
    {
        // ToArray copies the list, so later changes to the caller's list do not reach the stored
        // vertices.
        m_Vertices = vertices.ToArray();
    }
    
    public Vector3[] GetVertices()
    {
        // Returns the stored array itself, so a caller's edits change this tag's data.
        return m_Vertices;
    }
    
    public void SetCheckMeshVisibility(bool check)
    {
        m_CheckMeshVisibility = check;
    }
    
    public bool GetCheckMeshVisibility()
    {
        return m_CheckMeshVisibility;
    }
    
    public void SetNonMappedSpecular(float specular)
    {
        m_NonMappedSpecular = specular;
    }
    
    public float GetNonMappedSpecular()
    {
        return m_NonMappedSpecular;
    }
    
    public void SetSpecularPower(float power)
    {
        m_SpecularPower = power;
    }
    
    public float GetSpecularPower()
    {
        return m_SpecularPower;
    }
}
