// Plain stand-ins for the game's missing post-processing components, bloom and lens flare: parts of
// the renderer, which is not rebuilt here. They take part in the game's component order and keep
// their switch; they draw nothing. Bloom's resolve target is a blank texture of the screen's size.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class BloomComponent : DrawableGameComponent
{
    private Texture2D m_ResolveTarget;

    public BloomComponent(Game game) : base(game) { m_DoEffect = true; }

    public bool m_DoEffect { get; set; }

    /// <summary>The frame drawn so far, which the effects sample.</summary>
    public Texture2D GetResolveTarget()
    {
        if (m_ResolveTarget == null)
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            m_ResolveTarget = new Texture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
        }
        return m_ResolveTarget;
    }
}

public class LensFlareComponent : DrawableGameComponent
{
    public LensFlareComponent(Game game) : base(game) { m_DoEffect = true; }

    public bool m_DoEffect { get; set; }
}
