/*
 * Builds, once per model, a table of cached effect parameters indexed by mesh, then by effect
 * within that mesh, then by parameter name. Each SetEffectParam overload looks up the
 * EffectParameterWrapper and calls its matching SetValue, which writes to the effect only when the
 * value differs from the cached one. Writes that repeat the cached value across draws therefore
 * skip the effect update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

// Class to wrap a model's Effect Parameters up and cache them for fast readd/write
public class ModelEffectWrapper
{
	// Properties
	private Dictionary<string, EffectParameterWrapper> [][] m_EffectArray;	// [Mesh][Effect][ParamName]
	
	// Constructor
	public ModelEffectWrapper(Model model)
	{	// Init vars
		m_EffectArray = new Dictionary<string, EffectParameterWrapper>[model.Meshes.Count][];
		for( int mesh_index = 0; mesh_index < model.Meshes.Count; ++mesh_index )
		{
			m_EffectArray[mesh_index] = new Dictionary<string, EffectParameterWrapper>[model.Meshes[mesh_index].Effects.Count];
			for( int effect_index = 0; effect_index < model.Meshes[mesh_index].Effects.Count; ++effect_index )
			{
				Effect effect = model.Meshes[mesh_index].Effects[effect_index];
				m_EffectArray[mesh_index][effect_index] = new Dictionary<string, EffectParameterWrapper>();
				foreach (EffectParameter param in effect.Parameters)
				{
					// A name that repeats within one effect keeps only the wrapper created last.
					m_EffectArray[mesh_index][effect_index][param.Name] = new EffectParameterWrapper(param);
				}
			}
		}
	}
	
	// Member fns
	public void SetEffectParam(int mesh_index, int effect_index, string param_name, int value)
	{
		// An index out of range or a parameter name the effect lacks throws, because the jagged
		// array and the Dictionary indexer are used without checks.
		m_EffectArray[mesh_index][effect_index][param_name].SetValue(value);
	}
	
	public void SetEffectParam(int mesh_index, int effect_index, string param_name, float value)
	{
		m_EffectArray[mesh_index][effect_index][param_name].SetValue(value);
	}
	
	public void SetEffectParam(int mesh_index, int effect_index, string param_name, Vector3 value)
	{
		m_EffectArray[mesh_index][effect_index][param_name].SetValue(value);
	}
	
	public void SetEffectParam(int mesh_index, int effect_index, string param_name, Matrix value)
	{
		m_EffectArray[mesh_index][effect_index][param_name].SetValue(value);
	}
	
	public void SetEffectParam(int mesh_index, int effect_index, string param_name, Texture2D value)
	{
		m_EffectArray[mesh_index][effect_index][param_name].SetValue(value);
	}
}
