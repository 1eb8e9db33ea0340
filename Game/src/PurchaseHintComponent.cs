/*
 * Shows a hint window that invites the player to buy the full version and opens the marketplace
 * when Y is pressed. Each frame, Update decides whether the hint should show. The hint needs
 * SetEnabled(true), trial mode, and a valid non-guest gamer. Update eases the window's animation
 * toward 1 when all hold and toward 0 otherwise. Draw always draws the window, but adds the Y
 * button image and text only once the animation has moved off zero. LoadContent sets the window's
 * side, centre and size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

using System;
using System.Diagnostics;

public class PurchaseHintComponent : GuiComponent
{
    public PurchaseHintComponent()
    {
		// Starts disabled, so the hint stays closed until SetEnabled(true) is called.
		m_Enabled = false;
        m_PurchaseHint = new GuiCurvedWindow();
        m_PurchaseString = new TALDEVANString( "Purchase Full Version" );
        m_PurchaseBoxBounds = new TALDEVANClickableBounds();
    }

    public override void LoadContent( ContentManager content )
    {
        base.LoadContent( content );

        m_PurchaseHint.SetAttachSide( GuiCurvedWindow.AttachSide.Left );
        m_PurchaseHint.SetPositionCentre( PURCHASE_HINT_WINDOW_POS_CENTRE );
        m_PurchaseHint.SetSizeInner( PURCHASE_HINT_WINDOW_SIZE );
        // Starting at progression 0 keeps the button and text undrawn until Update eases the
        // window open.
        m_PurchaseHint.SetAnimationProgression( 0.0f );
    }

    // Get and Set
    public virtual void SetEnabled( bool enabled ) { m_Enabled = enabled; }

    // Standard Functions
    public override void Update()
    {
        base.Update();

        if ( m_Enabled && GuideWrapper.IsTrialMode() && GuideWrapper.IsGamerValid() && ! GuideWrapper.IsGamerGuest() )
        {
            m_PurchaseHint.LerpToAnimationProgression( 1.0f );

            // The Guide check avoids asking for the marketplace while the Guide is already open.
            // The catch covers the Guide opening between the check and the call.
            if ( InputManager.WasButtonJustPressed( Buttons.Y ) && ! GuideWrapper.IsVisible() )
            {
                try
                {
                    // show the upsell screen
                    Guide.ShowMarketplace( InputManager.GetControllingPlayerIndex() );

                    // The confirm sound plays only if ShowMarketplace returned without throwing.
                    AudioManager.PlaySoundEffect( "UI_Confirm" );
                }
                catch ( GuideAlreadyVisibleException )
                {
                    Trace.WriteLine( "Exception while trying to show marketplace UI" );
                }
            }
        }
        else
        {
            // If any condition fails, including leaving trial mode or disabling the hint, the
            // window eases back to 0.
            m_PurchaseHint.LerpToAnimationProgression( 0 );
        }

    }

    public override void Draw()
    {
        base.Draw();

        m_PurchaseHint.Draw();

        // The small threshold skips the button and text until the window has started opening, and
        // again once it has almost closed.
        if ( m_PurchaseHint.GetAnimationProgression() > 0.01f )
        {
            Vector2 lTopLeft = m_PurchaseHint.GetTopLeftPosition();

            Texture2D lButton = GuiManager.GetPromptComponent().GetButtonTextureNoLogic( "Y" );
            if ( lButton != null )
            {
                Primitives2D.AddBar( lTopLeft + new Vector2( PURCHASE_HINT_BUTTON_POS_X,
                    PURCHASE_HINT_BUTTON_POS_Y ),
                    new Vector2( PURCHASE_HINT_BUTTON_SIZE, PURCHASE_HINT_BUTTON_SIZE ),
                    Color.White, lButton );
            }


            Text.AddShadowText( m_PurchaseString, lTopLeft.X + PURCHASE_HINT_TEXT_POS_X,
                 lTopLeft.Y + PURCHASE_HINT_TEXT_POS_Y, Text.FontType.GAME, Color.White, Color.Red );
        }
    }

    private static Vector2 PURCHASE_HINT_WINDOW_POS_CENTRE = new Vector2( 230, 628 );
    private static Vector2 PURCHASE_HINT_WINDOW_SIZE = new Vector2( 245, 30 );

    private static float PURCHASE_HINT_BUTTON_POS_X = 18;
    private static float PURCHASE_HINT_BUTTON_POS_Y = 25;
    private static float PURCHASE_HINT_BUTTON_SIZE = 32;
    /// <summary>
    /// The text X is derived from the button X, so moving the button moves the text too: 18 + 42 =
    /// 60 from the window's left edge.
    /// </summary>
    private static float PURCHASE_HINT_TEXT_POS_X = PURCHASE_HINT_BUTTON_POS_X + 42;
    private static float PURCHASE_HINT_TEXT_POS_Y = 30;

    private bool m_Enabled;

    private GuiCurvedWindow m_PurchaseHint;

    private TALDEVANString m_PurchaseString;
    private TALDEVANClickableBounds m_PurchaseBoxBounds;
}
