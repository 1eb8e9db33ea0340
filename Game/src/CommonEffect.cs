/********************************************************************/
// Shader Manager.
/********************************************************************/
public enum CommonEffect
{
    /// <summary>
    /// MeshPartTag's constructor defaults to StaticModelDiffuseColour rather than the first value,
    /// StaticModel.
    /// </summary>
    StaticModel,
    StaticModelDiffuseColour,
    StaticModelColour,
    StaticModelNormalSpec,
    SkinnedModel,
    SkinnedModelNormalSpec,
};
