using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/*	A class to cache effect parameters to avoid redundant SetValue(...) calls. */
public class EffectParameterWrapper
{
	// Properties
	private EffectParameter m_Param;
	
	// Cache data members for as many parameter types as are needed
	private int m_PreviousValueInt;
	private float m_PreviousValueFloat;
	private Vector3 m_PreviousValueVector3;
	private Matrix m_PreviousValueMatrix;
	private Matrix[] m_PreviousValueMatrixArray;
	private Texture2D m_PreviousValueTexture2D;
	private TextureCube m_PreviousValueTextureCube;
	
	// Constructor
	public EffectParameterWrapper(EffectParameter param)
	{
		// Store ref
		m_Param = param;
		
		// Init default cached vals
		m_PreviousValueInt = 0;
		// These starting values act as the cache until the parameter's own value of its type
		// replaces them below.
		m_PreviousValueFloat = 0f;
		m_PreviousValueVector3 = Vector3.Zero;
		m_PreviousValueMatrix = Matrix.Identity;
		m_PreviousValueMatrixArray = null;
		m_PreviousValueTexture2D = null;
		m_PreviousValueTextureCube = null;
		
		// Overwrite with actual if available
		EffectParameterClass lClass = m_Param.ParameterClass;
		if (lClass == EffectParameterClass.Scalar && m_Param.ParameterType == EffectParameterType.Int32)	m_PreviousValueInt = m_Param.GetValueInt32();
		if (lClass == EffectParameterClass.Scalar && m_Param.ParameterType == EffectParameterType.Single)	m_PreviousValueFloat = m_Param.GetValueSingle();
		if (lClass == EffectParameterClass.Vector && m_Param.ColumnCount == 3)		m_PreviousValueVector3 = m_Param.GetValueVector3();
		if (lClass == EffectParameterClass.MatrixRows || lClass == EffectParameterClass.MatrixColumns)	m_PreviousValueMatrix = m_Param.GetValueMatrix();
		if (m_Param.ParameterType == EffectParameterType.Texture2D)		m_PreviousValueTexture2D = m_Param.GetValueTexture2D();
		if (m_Param.ParameterType == EffectParameterType.TextureCube)	m_PreviousValueTextureCube = m_Param.GetValueTextureCube();
	}
	
	// Member fns
	public void SetValue(int value)
	{
		// The cache only knows values written through this wrapper. If other code sets the
		// parameter directly, a later call with the cached value is skipped.
		if (value != m_PreviousValueInt)
		{
			m_Param.SetValue(value);
			m_PreviousValueInt = value;
		}
	}
	
	public void SetValue(float value)
	{
		// NaN never equals itself, so a NaN value is pushed on every call.
		if (value != m_PreviousValueFloat)
		{
			m_Param.SetValue(value);
			m_PreviousValueFloat = value;
		}
	}
	
	public void SetValue(Vector3 value)
	{
		if (value != m_PreviousValueVector3)
		{
			m_Param.SetValue(value);
			m_PreviousValueVector3 = value;
		}
	}
	
	public void SetValue(Matrix value)
	{	
		// Matrix equality is exact per component, so tiny float drift still counts as a change.
		if (value != m_PreviousValueMatrix)
		{
			m_Param.SetValue(value);
			m_PreviousValueMatrix = value;
		}
	}
	
	public void SetValue(Matrix[] value)
	{	// Note - no way to tell if these two are identical (value check required!!!)
		// Arrays are not compared, so every call reaches the effect.
		m_Param.SetValue(value);
		m_PreviousValueMatrixArray = value;
	}
	
	public void SetValue(Texture2D value)
	{
		// Textures are compared by reference: a different texture object is always set, even with
		// the same contents.
		if (value != m_PreviousValueTexture2D)
		{
			m_Param.SetValue(value);
			m_PreviousValueTexture2D = value;
		}
	}
	
	public void SetValue(TextureCube value)
	{
		if (value != m_PreviousValueTextureCube)
		{
			m_Param.SetValue(value);
			m_PreviousValueTextureCube = value;
		}
	}
}
