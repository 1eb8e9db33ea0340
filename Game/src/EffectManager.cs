/*
 * Loads the game's shared shader effects once and hands them out by CommonEffect key, and sets the
 * scene-wide parameters that all of them need. Init must run before anything else, because every
 * other method indexes the dictionary it creates. SetupForShadows switches every effect to its
 * shadow technique. SetupForColour switches every effect back to its colour technique and binds
 * the shadow map, camera and lighting values. Drawing code brackets its geometry with BeginEffect,
 * then BeginPass and EndPass for each pass, then EndEffect, and every one of these calls forwards
 * to the matching EffectWrapper.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class EffectManager
{
    public static void Init(ContentManager content_manager)
    {
        // Keys are the enum values cast to int. The content paths do not always match the enum
        // names: StaticModelNormalSpec, for instance, loads StaticModelNormal.
        s_Effects = new Dictionary<int, EffectWrapper>();
        s_Effects[(int)CommonEffect.StaticModel] = new EffectWrapper(content_manager, "Shaders\\StaticModel");
        s_Effects[(int)CommonEffect.StaticModelDiffuseColour] = new EffectWrapper(content_manager, "Shaders\\StaticModelDiffuseColour");
		s_Effects[(int)CommonEffect.StaticModelColour] = new EffectWrapper(content_manager, "Shaders\\StaticModelColour");
        s_Effects[(int)CommonEffect.StaticModelNormalSpec] = new EffectWrapper(content_manager, "Shaders\\StaticModelNormal");
        s_Effects[(int)CommonEffect.SkinnedModel] = new EffectWrapper(content_manager, "Shaders\\SkinnedModel");
        s_Effects[(int)CommonEffect.SkinnedModelNormalSpec] = new EffectWrapper(content_manager, "Shaders\\SkinnedNormalModel");
    }

    public static void Update(GameTime gameTime)
    {

    }

    public static void Draw()
    {
    }

    public static void SetupForShadows()
    {
        Camera lCamera = CameraManager.GetCurrentCamera();
        foreach (KeyValuePair<int, EffectWrapper> lKeyValuePair in s_Effects)
        {
            lKeyValuePair.Value.SetTechnique("BasicEffectShadow");
            lKeyValuePair.Value.SetParam("LightViewProj", lCamera.GetLightViewProjection());
            // Skinned effects are skipped for World. Every other name set here must exist in every
            // effect, because the wrapper's dictionary lookup throws KeyNotFoundException on a
            // name that was not loaded.
            if ( lKeyValuePair.Key != (int)CommonEffect.SkinnedModel &&
                 lKeyValuePair.Key != (int)CommonEffect.SkinnedModelNormalSpec )
            {
                lKeyValuePair.Value.SetParam("World", Matrix.Identity);
            }
        }
    }

    public static void SetupForColour()
    {
        Camera lCamera = CameraManager.GetCurrentCamera();
        foreach (KeyValuePair<int, EffectWrapper> lKeyValuePair in s_Effects)
        {
            lKeyValuePair.Value.SetTechnique("BasicEffect");
            // This binds whatever texture GraphicsManager holds as the shadow map when the call is
            // made.
            lKeyValuePair.Value.SetParam("ShadowMap", GraphicsManager.GetShadowMapTexture());
            lKeyValuePair.Value.SetParam("LightViewProj", lCamera.GetLightViewProjection());
            lKeyValuePair.Value.SetParam("Alpha", 1.0f);
            lKeyValuePair.Value.SetParam("EyePosition", lCamera.GetPosition());
            lKeyValuePair.Value.SetParam("View", lCamera.GetView());
            lKeyValuePair.Value.SetParam("Projection", lCamera.GetProjection());
            lKeyValuePair.Value.SetParam("AmbientLightColor", Lighting.GetAmbientColourVec3());
			// Lighting's directions are sent with their sign flipped, so each shader receives the
			// opposite of the vector Lighting stores.
			lKeyValuePair.Value.SetParam("DirLight0Direction", -Lighting.GetLight1Direction());
			lKeyValuePair.Value.SetParam("DirLight0DiffuseColor", Lighting.GetLight1Colour());
			lKeyValuePair.Value.SetParam("DirLight0SpecularColor", Lighting.GetLight1Colour());
			lKeyValuePair.Value.SetParam("DirLight1Direction", -Lighting.GetLight2Direction());
			lKeyValuePair.Value.SetParam("DirLight1DiffuseColor", Lighting.GetAmbientColourVec3());
			lKeyValuePair.Value.SetParam("DirLight1SpecularColor", Lighting.GetLight2Colour());
            lKeyValuePair.Value.SetParam("NoTextureSpecularScale", 0.5f);
            lKeyValuePair.Value.SetParam("SpecularPower", 16.0f);
            // Time is refreshed on every call so that shaders see the current game time.
            lKeyValuePair.Value.SetParam("Time", Time.GetTime());
            if (lKeyValuePair.Key != (int)CommonEffect.SkinnedModel &&
                lKeyValuePair.Key != (int)CommonEffect.SkinnedModelNormalSpec)
            {
                lKeyValuePair.Value.SetParam("World", Matrix.Identity);
            }
            // Only these four effects get the skybox cubemap; StaticModelDiffuseColour and
            // StaticModelColour are left without it.
            if ( lKeyValuePair.Key == (int)CommonEffect.SkinnedModel ||
                 lKeyValuePair.Key == (int)CommonEffect.SkinnedModelNormalSpec ||
                 lKeyValuePair.Key == (int)CommonEffect.StaticModelNormalSpec ||
                 lKeyValuePair.Key == (int)CommonEffect.StaticModel)
            {
                lKeyValuePair.Value.SetParam("SkyboxCubemap", Skybox.GetCubemapTexture());
            }
        }
    }
    public static void SetCurrentRenderTargetAsFrameBuffer()
    {
        // Every loaded effect receives the bloom component's resolve target as FrameBufferTexture.
        Texture2D lFrameBuffer = GraphicsManager.GetBloomComponent().GetResolveTarget();
        foreach (KeyValuePair<int, EffectWrapper> lKeyValuePair in s_Effects)
        {
            lKeyValuePair.Value.SetParam("FrameBufferTexture", lFrameBuffer);
        }
    }

    /// <summary>
    /// Each accessor indexes the dictionary directly, so Init must have run and the key must have
    /// been loaded, or the lookup throws.
    /// </summary>
    public static EffectWrapper GetEffect(CommonEffect effect)
    {
        return s_Effects[(int) effect];
    }

    public static Effect GetXNAEffect(CommonEffect effect)
    {
        return s_Effects[(int) effect].GetXNAEffect();
    }
    
    public static void SetTechnique(CommonEffect effect, string technique)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        lWrapper.SetTechnique(technique);
    }

    public static void SetParam(CommonEffect effect, string param_name, int param_value)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        EffectParameterWrapper lParam = lWrapper.GetParam(param_name);
        lParam.SetValue(param_value);
    }
    public static void SetParam(CommonEffect effect, string param_name, float param_value)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        EffectParameterWrapper lParam = lWrapper.GetParam(param_name);
        lParam.SetValue(param_value);
    }
    public static void SetParam(CommonEffect effect, string param_name, Vector3 param_value)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        EffectParameterWrapper lParam = lWrapper.GetParam(param_name);
        lParam.SetValue(param_value);
    }
    public static void SetParam(CommonEffect effect, string param_name, Matrix param_value)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        EffectParameterWrapper lParam = lWrapper.GetParam(param_name);
        lParam.SetValue(param_value);
    }
    public static void SetParam(CommonEffect effect, string param_name, Texture2D param_value)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        EffectParameterWrapper lParam = lWrapper.GetParam(param_name);
        lParam.SetValue(param_value);
    }
    
    /// <summary>
    /// The pass count belongs to the current technique, so read it after SetTechnique or a Setup
    /// call has chosen the technique.
    /// </summary>
    public static int GetNumPasses(CommonEffect effect)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        return lWrapper.GetNumPasses();
    }

    /// <summary>
    /// Calling BeginEffect, then BeginPass and EndPass for each index below GetNumPasses, then
    /// EndEffect, follows the begin/end pairing that the XNA Effect API expects.
    /// </summary>
    public static void BeginEffect(CommonEffect effect)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        lWrapper.BeginEffect();
    }

    public static void EndEffect(CommonEffect effect)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        lWrapper.EndEffect();
    }

    public static void BeginPass(CommonEffect effect, int pass)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        lWrapper.BeginPass(pass);
    }

    public static void EndPass(CommonEffect effect, int pass)
    {
        EffectWrapper lWrapper = s_Effects[(int)effect];
        lWrapper.EndPass(pass);
    }

    /// <summary>
    /// The private constructor leaves the class as a static-only holder.
    /// </summary>
    private EffectManager()
    {
    }

    private static Dictionary<int, EffectWrapper> s_Effects;
}
