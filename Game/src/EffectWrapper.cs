/*
 * Wraps one loaded XNA Effect so that callers set parameters by name and switch techniques
 * cheaply. The constructor loads the effect and builds one EffectParameterWrapper per parameter,
 * keyed by name. Every SetParam and GetParam goes through that map, so an unknown name throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public class EffectWrapper
{

    public EffectWrapper(ContentManager content_manager, string path)
    {
        m_Name = path;
        m_Effect = content_manager.Load<Effect>(path);
        
        m_Params = new Dictionary<string, EffectParameterWrapper>();
        foreach (EffectParameter lParam in m_Effect.Parameters)
        {
            // The wrappers are built once here, so later lookups reuse them rather than searching
            // m_Effect.Parameters each time.
            m_Params[lParam.Name] = new EffectParameterWrapper(lParam);
        }

        m_CurrentTechnique = "";
    }

    // You probably should never use this, it's for when I know I'm doing something wrong with my wrapper
    public Effect GetXNAEffect()
    {
        return m_Effect;
    }

    public void SetTechnique(string technique)
    {
        // The last applied name is remembered, so calling this every frame with the same technique
        // skips the lookup and the reassignment.
        if (technique != m_CurrentTechnique)
        {
            m_Effect.CurrentTechnique = m_Effect.Techniques[technique];
            m_CurrentTechnique = technique;
        }
    }

    public EffectParameterWrapper GetParam(string param_name)
    {
        return m_Params[param_name];
    }
    public void SetParam(string param_name, int value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }
    public void SetParam(string param_name, float value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }
    public void SetParam(string param_name, Vector3 value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }
    public void SetParam(string param_name, Matrix value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }
    public void SetParam(string param_name, Matrix[] value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }
    public void SetParam(string param_name, Texture2D value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }
    public void SetParam(string param_name, TextureCube value)
    {
        EffectParameterWrapper lParam = m_Params[param_name];
        lParam.SetValue(value);
    }

    /// <summary>
    /// This reads the pass count of whichever technique is current, so the result can change after
    /// SetTechnique.
    /// </summary>
    public int GetNumPasses()
    {
        return m_Effect.CurrentTechnique.Passes.Count;
    }

    public void BeginEffect()
    {
        m_Effect.Begin();
    }
    public void EndEffect()
    {
        m_Effect.End();
    }

    public void BeginPass(int pass)
    {
        // pass is an index into the current technique's passes, whose count GetNumPasses reports.
        m_Effect.CurrentTechnique.Passes[pass].Begin();
    }
    public void EndPass(int pass)
    {
        m_Effect.CurrentTechnique.Passes[pass].End();
    }

    private string m_Name;
    private Effect m_Effect;
    private Dictionary<string, EffectParameterWrapper> m_Params;
    private string m_CurrentTechnique;
}
