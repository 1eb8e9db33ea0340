/*
 * Pause menu as a small state machine. Show opens the main menu, and Update, run each frame, reads
 * input to resume or open the options submenu. It also shows a confirm dialog before restarting
 * the current game mode or returning to the frontend. m_State decides which menu is active and
 * what GetMenu returns, and None means closed. Options toggle profile flags and rewrite their
 * On/Off labels. The title window animates in on the main menu and out when closed, and the Pause
 * caption is drawn only while the title shows.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class PauseMenuComponent : GuiComponent
{
    /// <summary>
    /// Each value is a menu mode; None is the closed state that IsClosed reports.
    /// </summary>
    enum AnimationState
    {
        None,
        Idle_Main,
        Idle_Options,

        Idle_ConfirmRestartMission,
        Idle_ConfirmReturnToFrontend
    }

    /// <summary>
    /// Offset of the Pause caption from the title window's top-left corner.
    /// </summary>
    private static float TITLE_TEXT_POS_X = 25.0f;
    private static float TITLE_TEXT_POS_Y = 30.0f;

    private TALDEVANMenu             m_Menu;
    private TALDEVANMenu             m_OptionsMenu;
    private GuiCurvedWindow     m_Title;

    private AnimationState      m_State;

    /// <summary>
    /// Starts closed with the main menu inactive; Show and Hide set both menus' active flags.
    /// </summary>
    public PauseMenuComponent( ) 
    {
        m_Menu          = new TALDEVANMenu();
        m_Menu.SetActive( false );
        m_Menu.AddMenuOption( "Resume" );
        m_Menu.AddMenuOption( "Objectives" );
        m_Menu.AddMenuOption( "Options" );
        m_Menu.AddMenuOption( "Restart Mission" );
        m_Menu.AddMenuOption( "Return to Main Menu" );

        m_OptionsMenu   = new TALDEVANMenu();
        m_OptionsMenu.AddMenuOption( "Draw Grid" );
        m_OptionsMenu.AddMenuOption( "Vibration" );

        m_Title         = new GuiCurvedWindow();

        m_State         = AnimationState.None;
    }

    public override void LoadContent( ContentManager content )
    {
        // Places the title window on the left side with a fixed centre and inner size.
        m_Title.SetAttachSide( GuiCurvedWindow.AttachSide.Left );
        m_Title.SetPositionCentre( new Vector2( 200, 150 ) );
        m_Title.SetSizeInner( new Vector2( 100, 30 ) );
    }

    /// <summary>
    /// Always opens on the main menu and sets the option labels from the current profile, so they
    /// match its flags at open time.
    /// </summary>
    public virtual void Show()
    {
        m_State = AnimationState.Idle_Main;
        m_Menu.SetActive( true );
        m_OptionsMenu.SetActive( false );

        m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );
        m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );
    }

    /// <summary>
    /// Closes at once with no sound; the title animates out on later updates through the default
    /// case.
    /// </summary>
    public virtual void Hide()
    {
        m_State = AnimationState.None;
        m_Menu.SetActive( false );
        m_OptionsMenu.SetActive( false );
    }

    public virtual bool IsClosed()
    {
        return m_State == AnimationState.None;
    }

    /// <summary>
    /// Returns null in the confirm modes and when closed, so callers must check before use.
    /// </summary>
    public virtual TALDEVANMenu GetMenu()
    {
        switch ( m_State )
        {
        case AnimationState.Idle_Main:
            return m_Menu;
        case AnimationState.Idle_Options:
            return m_OptionsMenu;
        default:
            return null;
        }
    }

    public override void Update( )
    {
        base.Update();

        // Both menus are updated every frame in every mode, before the mode is handled.
        m_Menu.Update();
		m_OptionsMenu.Update();

        switch ( m_State )
        {
        case AnimationState.Idle_Main:
            {
                // Only the main mode and the closed mode move the title, so it holds its progress
                // during the options and confirm modes.
                m_Title.LerpToAnimationProgression( 1.0f );

                bool close = false;
                // Pause is checked before a selection, so pressing both in one frame closes the
                // menu.
                if ( InputManager.WasActionJustPressed( InputManager.eAction.Pause ) )
                {
                    close = true;
                    AudioManager.PlaySoundEffect("UI_Confirm" );
                    
                }
                else if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) || m_Menu.WasItemSelected() )
                {
                    // Items are matched by their label strings, so these literals must equal the
                    // labels added in the constructor.
                    TALDEVANString name = m_Menu.GetCurrentMenuOption();

                    if ( name.Equals( "Resume" ) ) 
                    {
                        close = true;
                        AudioManager.PlaySoundEffect( "UI_Confirm" );
                    }
                    else if ( name.Equals( "Options" ) ) 
                    {
                        m_State = AnimationState.Idle_Options;
                        m_Menu.SetActive( false );
                        m_OptionsMenu.SetActive( true );
                        AudioManager.PlaySoundEffect( "UI_Confirm" );
                    }
                    else if ( name.Equals( "Restart Mission" ) ) 
                    {
                        // The main menu goes inactive while the dialog is up, and the confirm mode
                        // then polls for the answer.
                        GuiManager.GetConfirmComponent().Show( Text.GetNewString( "All progress made on this level will be lost.  Restart?" ), true, true );
                        m_State = AnimationState.Idle_ConfirmRestartMission;
                        m_Menu.SetActive( false );
                        AudioManager.PlaySoundEffect( "UI_Confirm" );
                    }
                    else if ( name.Equals( "Return to Main Menu" ) ) 
                    {
                        GuiManager.GetConfirmComponent().Show( Text.GetNewString( "All progress made on this level will be lost.  Continue?" ), true, true );
                        m_State = AnimationState.Idle_ConfirmReturnToFrontend;
                        m_Menu.SetActive( false );
                        AudioManager.PlaySoundEffect( "UI_Confirm" );
                    }
                }
                else if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
                {
                    close = true;
                    AudioManager.PlaySoundEffect( "UI_Cancel" );
                }

                // Both menus are deactivated so neither stays active once the state is None.
                if ( close )
                {
                    m_State = AnimationState.None;
                    m_Menu.SetActive( false );
					m_OptionsMenu.SetActive( false );
                }
            }
            break;

        case AnimationState.Idle_Options:
            {
                bool close = false;
                // Pause here closes the whole pause menu, while Cancel only returns to the main
                // menu.
                if ( InputManager.WasActionJustPressed( InputManager.eAction.Pause ) )
                {
                    close = true;
                    AudioManager.PlaySoundEffect( "UI_Confirm" );
                }
                else if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) || m_OptionsMenu.WasItemSelected() )
                {
                    TALDEVANString name = m_OptionsMenu.GetCurrentMenuOption();

                    if ( name.Equals( "Draw Grid" ) )
                    {
                        // Flips the profile flag, then rewrites the label from the new value so
                        // the text and the flag stay in step.
                        Profile.GetCurrentProfile().m_DrawGrid = ! Profile.GetCurrentProfile().m_DrawGrid;
                        m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );
                        AudioManager.PlaySoundEffect( "UI_Confirm" );
                    }
                    else if ( name.Equals( "Vibration" ) )
                    {
                        Profile.GetCurrentProfile().m_Vibration = !Profile.GetCurrentProfile().m_Vibration;
                        m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );
                        AudioManager.PlaySoundEffect( "UI_Confirm" );
                    }
                }
                else if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
                {
                    m_State = AnimationState.Idle_Main;
                    m_Menu.SetActive( true );
                    m_OptionsMenu.SetActive( false );
                    AudioManager.PlaySoundEffect( "UI_Cancel" );
                }

                if ( close )
                {
                    m_State = AnimationState.None;
                    m_Menu.SetActive( false );
                    m_OptionsMenu.SetActive( false );
                }
            }
            break;

        case AnimationState.Idle_ConfirmRestartMission:
            {
                // The response is polled each frame; anything other than Confirm or Cancel keeps
                // this mode waiting.
                if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
                {
                    // Unpauses before tearing down and re-initialising the current game mode with
                    // the shared content manager.
                    Time.SetPaused( false );

                    GameModeManager.GetCurrentMode().Deinitialise();
                    GameModeManager.GetCurrentMode().Initialise( GameMode.s_ContentManager );

                    m_State = AnimationState.None;
                    m_Menu.SetActive( false );
                    m_OptionsMenu.SetActive( false );
                    AudioManager.PlaySoundEffect( "UI_Confirm" );
                }
                else if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel )
                {
                    // Cancel re-enables only the main menu; the options menu was already inactive.
                    m_State = AnimationState.Idle_Main;
                    m_Menu.SetActive( true );
                    AudioManager.PlaySoundEffect( "UI_Cancel" );
                }
            }
            break;

        case AnimationState.Idle_ConfirmReturnToFrontend:
            {
                if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
                {
                    Time.SetPaused( false );
                    m_State = AnimationState.None;
                    m_Menu.SetActive( false );
                    m_OptionsMenu.SetActive( false );
                    AudioManager.PlaySoundEffect( "UI_Confirm" );

                    // The mode switch comes last, after this menu has closed itself and unpaused
                    // time.
                    GameModeManager.SetCurrentMode( GameModeManager.s_FrontendMode );
                }
                else if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel )
                {
                    m_State = AnimationState.Idle_Main;
                    m_Menu.SetActive( true );
                    AudioManager.PlaySoundEffect( "UI_Cancel" );
                }
            }
            break;

        default:
            // Closed: animates the title back out.
            m_Title.LerpToAnimationProgression( 0.0f );
            break;
        }
    }

    public override void Draw()
    {
        base.Draw();

        // Both menus are drawn in every mode, before the title.
        m_Menu.Draw();
        m_OptionsMenu.Draw();

        m_Title.Draw();
        // The caption appears only while the title window is at least partly shown, at a fixed
        // offset from its top-left corner.
        if ( m_Title.GetAnimationProgression() > 0.0f )
        {
            Vector2 pos             = m_Title.GetTopLeftPosition();
            Text.AddText( Text.GetNewString("Pause" ), pos.X + TITLE_TEXT_POS_X, pos.Y + TITLE_TEXT_POS_Y, Text.FontType.GAME, Color.White );

        }
    }
}
