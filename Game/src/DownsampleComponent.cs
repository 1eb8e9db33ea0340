/*
 * While m_DoEffect is set, copies the colour render target held by GraphicsManager onto the back
 * buffer on each draw. First it clears the depth-stencil buffer and render targets 0 and 1, so the
 * sprite batch draws to the screen. It then stretches the texture to the back-buffer size with
 * blending off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

public class DownsampleComponent : DrawableGameComponent
{
    private SpriteBatch m_SpriteBatch;

    public bool m_DoEffect { get; set; }

    public DownsampleComponent( Game game ) : base( game ) 
    {
        m_DoEffect = true;
    }

    protected override void LoadContent()
    {
        m_SpriteBatch = new SpriteBatch( GraphicsDevice );
    }

    public override void Update( GameTime gameTime )
    {
        base.Update( gameTime );
    }

    public override void Draw( GameTime gameTime )
    {
        if ( !m_DoEffect )
        {
            return;
        }

        // The target size comes from GraphicsManager's device presentation parameters.
        PresentationParameters pp = GraphicsManager.GetDevice().PresentationParameters;

        // Unset any RenderTargets and DepthStencilBuffers that might be set
        GraphicsDevice.DepthStencilBuffer = null;
        GraphicsDevice.SetRenderTarget( 0, null );
        GraphicsDevice.SetRenderTarget( 1, null );

        // Now draw the colour render target to the screen.
        m_SpriteBatch.Begin( SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None );

        m_SpriteBatch.Draw( GraphicsManager.GetColourRenderTarget().GetTexture(), new Rectangle( 0, 0, pp.BackBufferWidth, pp.BackBufferHeight ), Color.White );

        m_SpriteBatch.End();
    }
}
