/*
 * Holds one mesh's primitive count and render pass, together with a text label of its model name
 * and count.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public class TrackingMeshStats
{
    public enum Pass
    {
        None = 0,
        OpaqueAndTransparent = 1,
        Shadow = 2
    }

	public TALDEVANString m_ModelAndPrims;
	public int m_NumPrimitives;
	public Pass m_Pass;

	public TrackingMeshStats()
	{
		m_ModelAndPrims = new TALDEVANString();
		m_NumPrimitives = 0;
		m_Pass = Pass.None;

	}
	/// <summary>
	/// The label stores the model name, a space and then the primitive count, and the count is also
	/// kept separately as m_NumPrimitives.
	/// </summary>
	public void Set( string model_name, int num_prims, Pass pass)
	{
		m_ModelAndPrims.Format(model_name, " ", num_prims);
		m_NumPrimitives = num_prims;
		m_Pass = pass;
	}
};
