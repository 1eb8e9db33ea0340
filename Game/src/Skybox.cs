/*
 * Draws a skybox from six quads set 500 units out along each axis, and holds a cubemap texture
 * that other code can fetch. Init must run before Draw or GetCubemapTexture. Init builds the quads
 * and gives each the skybox shader. It loads one texture per face in the same index order as the
 * quads, loads the cubemap and sets Visible. Draw does nothing while Visible is false; otherwise
 * it tints each face with the first light's colour and draws it with depth writes off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class Skybox
{
    static private Texture2D[] s_SkyboxTextures;
    static private Quad[] s_SkyboxSides;
    static private TextureCube s_SkyboxCubemapTexture;

    static public bool Visible { get; set; }

    /// <summary>
    /// Private and empty: everything else is static, so outside code cannot make an instance.
    /// </summary>
    private Skybox(ContentManager content_manager)
    {
    }	

	static public void Init(ContentManager content_manager)
	{
        float lSize = 1000.0f;
        // Offsetting each face by half the size makes the six faces meet at the cube's edges: 1000
        // / 2 = 500.
        float lSizeOver2 = lSize * 0.5f;

        s_SkyboxSides = new Quad[ 6 ];
        // Index i here must match texture i below: front at -Z, right at +X, back at +Z, left at
        // -X, top at +Y and bottom at -Y.
        s_SkyboxSides[ 0 ] = new Quad( content_manager, new Vector3( 0.0f, 0.0f, -lSizeOver2 ), new Vector3( 0.0f, 0.0f, 1.0f ), Vector3.Up, lSize, lSize );
        s_SkyboxSides[ 1 ] = new Quad( content_manager, new Vector3( lSizeOver2, 0.0f, 0.0f ), new Vector3( -1.0f, 0.0f, 0.0f ), Vector3.Up, lSize, lSize );
        s_SkyboxSides[ 2 ] = new Quad( content_manager, new Vector3( 0.0f, 0.0f, lSizeOver2 ), new Vector3( 0.0f, 0.0f, -1.0f ), Vector3.Up, lSize, lSize );
        s_SkyboxSides[ 3 ] = new Quad( content_manager, new Vector3( -lSizeOver2, 0.0f, 0.0f ), new Vector3( 1.0f, 0.0f, 0.0f ), Vector3.Up, lSize, lSize );
        // The top and bottom use a Z vector as the third argument, since Up would be parallel to
        // their second vector.
        s_SkyboxSides[ 4 ] = new Quad( content_manager, new Vector3( 0.0f, lSizeOver2, 0.0f ), new Vector3( 0.0f, -1.0f, 0.0f ), new Vector3( 0.0f, 0.0f, 1.0f ), lSize, lSize );
        s_SkyboxSides[ 5 ] = new Quad( content_manager, new Vector3( 0.0f, -lSizeOver2, 0.0f ), new Vector3( 0.0f, 1.0f, 0.0f ), new Vector3( 0.0f, 0.0f, -1.0f ), lSize, lSize );

        for ( int i = 0; i < 6; ++i )
        {
            s_SkyboxSides[ i ].SetEffect( "Shaders\\Skybox" );
        }

        s_SkyboxTextures = new Texture2D[ 6 ];
        s_SkyboxTextures[ 0 ] = content_manager.Load< Texture2D >( "Skybox\\Skybox_Front" );
        s_SkyboxTextures[ 1 ] = content_manager.Load< Texture2D >( "Skybox\\Skybox_Right" );
        s_SkyboxTextures[ 2 ] = content_manager.Load< Texture2D >( "Skybox\\Skybox_Back" );
        s_SkyboxTextures[ 3 ] = content_manager.Load< Texture2D >( "Skybox\\Skybox_Left" );
        s_SkyboxTextures[ 4 ] = content_manager.Load< Texture2D >( "Skybox\\Skybox_Top" );
        s_SkyboxTextures[ 5 ] = content_manager.Load< Texture2D >( "Skybox\\Skybox_Bottom" );

        s_SkyboxCubemapTexture = content_manager.Load< TextureCube >( "Skybox\\SkyboxCubemap" );

        Visible = true;
    }

    static public void Draw()
    {
        if ( ! Visible )
        {
            return;
        }

        // Depth writes are off while the faces draw, so the sky leaves the depth buffer untouched
        // and does not hide geometry drawn later; they are switched back on afterwards.
        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = false;

        for ( int i = 0; i < 6; ++i )
        {
            // The tint is refreshed every frame, so the sky follows changes to the first light's
            // colour.
            s_SkyboxSides[ i ].SetColourModulation( Lighting.GetLight1Colour() );
            s_SkyboxSides[ i ].Draw( s_SkyboxTextures[ i ] );
        }

        GraphicsManager.GetDevice().RenderState.DepthBufferWriteEnable = true;
    }

    static public TextureCube GetCubemapTexture()
    {
        return s_SkyboxCubemapTexture;
    }

}
