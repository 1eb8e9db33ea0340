/*
 * Static full-screen fade. s_CurrentFade is the opacity of a black overlay from 0 to 1, and
 * s_FadeDelta is its change per unit of pause-independent elapsed time. Starting a fade sets the
 * opacity and the rate; Update moves and clamps the opacity and stops at either end. Draw adds the
 * black bar while opacity is above zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class Fade
{
    private static float s_CurrentFade;
    private static float s_FadeDelta;

    private Fade()
    {
    }

    public static void StartFadeIn( float fade_time )
    {
        s_CurrentFade = 1.0f;
        // Example: fade_time 2 gives delta -0.5, so opacity falls from 1 to 0 over two units of
        // elapsed time.
        s_FadeDelta = -1.0f / fade_time;
    }

    public static void StartFadeOut( float fade_time )
    {
        s_CurrentFade = 0f;
        s_FadeDelta = 1.0f / fade_time;
    }

    public static bool IsFading( )
    {
        return ( s_FadeDelta != 0f );
    }

    public static bool IsFullyFadedIn( )
    {
        return ( s_CurrentFade == 0f );
    }
    public static bool IsFullyFadedOut( )
    {
        return ( s_CurrentFade == 1f );
    }

    public static void Update( )
    {
        float elapsed_time = Time.GetElapsedTimePauseIndependent( );

        s_CurrentFade += s_FadeDelta * elapsed_time;
        s_CurrentFade = MathHelper.Clamp( s_CurrentFade, 0, 1 );

        // A fade starts at an end, such as fade-in at 1, so without this check a frame with no
        // elapsed time would stop it before it moved.
        if ( elapsed_time > 0f )
        {
            if ( s_CurrentFade == 0f || s_CurrentFade == 1f )
            {
                s_FadeDelta = 0f;
            }
        }
    }

    public static void Draw( )
    {
        if ( s_CurrentFade > 0f )
        {
            Color col = new Color( 0f, 0f, 0f, s_CurrentFade );
            Primitives2D.AddBar( new Vector2( 0f, 0f ),
                                 new Vector2( GraphicsManager.GetScreenWidth(), GraphicsManager.GetScreenHeight() ),
                                 col );
        }
    }
}
