// Mesh Part Tag - Defines render type and type of shader used by mesh part.

public class MeshPartTag
{
    public enum RenderingType
    {
        Opaque,
        Transparent
    };
    
    public RenderingType	m_RenderingType { get; set; }
    public CommonEffect m_EffectType { get; set; }
    public bool		m_HasTextures { get; set; }

    /// <summary>
    /// A new part renders opaque, is assumed textured and uses StaticModelDiffuseColour until the
    /// loader changes these.
    /// </summary>
    public MeshPartTag()
    {
        m_RenderingType = RenderingType.Opaque;
		m_HasTextures = true;
		m_EffectType = CommonEffect.StaticModelDiffuseColour;
    }
}
