/// <summary>
/// Texture roles: plain Texture at 0, then NormalMap and SpecularMap.
/// </summary>
public enum TextureType
{
    Texture = 0,
    NormalMap,
    SpecularMap,
};
