/*
 * Copies each mesh part's texture maps and diffuse colour out of a model's effects at
 * construction, so they can later be pushed into an EffectWrapper and used to pick a shader.
 * Storage is indexed by mesh, then part. Each part's dictionary is keyed 0 for the base texture, 1
 * for the normal map and 2 for the specular map, and holds only the maps its effect exposed. Mesh
 * and part indices passed to the other methods must be within the model's counts.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class ModelTextureWrapper
{
    /// <summary>
    /// A key exists whenever the effect had that parameter, whatever texture value it held.
    /// </summary>
    private Dictionary<int, Texture2D>[][] m_TextureArray;
    private Vector3[][] m_ColourArray;

    public ModelTextureWrapper(Model model)
    {
        m_TextureArray = new Dictionary<int, Texture2D>[model.Meshes.Count][];
        // A part whose effect lacks DiffuseColor keeps the array default, Vector3.Zero.
        m_ColourArray = new Vector3[model.Meshes.Count][];

        for (int i = 0; i < model.Meshes.Count; i++)
        {
            m_TextureArray[i] = new Dictionary<int, Texture2D>[model.Meshes[i].MeshParts.Count];
            m_ColourArray[i] = new Vector3[model.Meshes[i].MeshParts.Count];

            for (int j = 0; j < model.Meshes[i].MeshParts.Count; j++)
            {
                // Reads the effect the part holds at this moment; later changes to the model's
                // effects are not reflected here.
                Effect effect = model.Meshes[i].MeshParts[j].Effect;

                m_TextureArray[i][j] = new Dictionary<int, Texture2D>();
                
                EffectParameter texture_param = effect.Parameters["Texture"];
                EffectParameter normal_param = effect.Parameters["NormalMap"];
                EffectParameter specular_param = effect.Parameters["SpecularMap"];
                EffectParameter colour_param = effect.Parameters["DiffuseColor"];

                if (texture_param != null)
                {
                    m_TextureArray[i][j][0] = texture_param.GetValueTexture2D();
                }
                if (normal_param != null)
                {
                    m_TextureArray[i][j][1] = normal_param.GetValueTexture2D();
                }
                if (specular_param != null)
                {
                    m_TextureArray[i][j][2] = specular_param.GetValueTexture2D();
                }
                if (colour_param != null)
                {
                    m_ColourArray[i][j] = colour_param.GetValueVector3();
                }
            }
        }
    }

    public void SetTexturesInEffect(int mesh, int part, EffectWrapper effect)
    {
        if (m_TextureArray[mesh][part].ContainsKey(0))
        {
            effect.SetParam("Texture", m_TextureArray[mesh][part][0]);
        }
        if (m_TextureArray[mesh][part].ContainsKey(1))
        {
            effect.SetParam("NormalMap", m_TextureArray[mesh][part][1]);
        }
        if (m_TextureArray[mesh][part].ContainsKey(2))
        {
            effect.SetParam("SpecularMap", m_TextureArray[mesh][part][2]);
        }
        // Set unconditionally, so a part with no DiffuseColor parameter pushes Vector3.Zero.
        effect.SetParam("DiffuseColor", m_ColourArray[mesh][part]);
    }

    public int GetNumTextures(int mesh, int part)
    {
        return m_TextureArray[mesh][part].Count;
    }

    public Texture GetTexture(TextureType type, int mesh, int part)
    {
        // Looks up by the enum's integer value, so only values 0, 1 or 2 can match, and absent
        // maps give null.
        if (m_TextureArray[mesh][part].ContainsKey((int)type))
        {
            return m_TextureArray[mesh][part][(int)type];
        }
        return null;
    }

    /// <summary>
    /// Picks a shader from how many texture parameters the part had: one gives StaticModel, two or
    /// three give StaticModelNormalSpec, none gives StaticModelColour.
    /// </summary>
    public CommonEffect GetEffectToUse(int mesh, int part)
    {
        // Counts keys, not which maps are present: a part with only NormalMap and SpecularMap also
        // counts two and gets StaticModelNormalSpec.
        int num_textures = GetNumTextures(mesh, part);
        switch (num_textures)
        {
            case 1: return CommonEffect.StaticModel;
            case 2:
            case 3: return CommonEffect.StaticModelNormalSpec;
            default: return CommonEffect.StaticModelColour;
        }
    }
}
