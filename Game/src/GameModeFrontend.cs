using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Miasma;

/// <summary>
/// Frontend menu.
/// </summary>
public class GameModeFrontend : GameMode
{
	#region Private Static Member Variables.
	static bool s_StartedSharingHighscores = false;
	#endregion

	#region Private Member Variables
	private TALDEVANMenu m_MainMenu;
	private TALDEVANMenu m_OptionsMenu;
	private TALDEVANMenu m_SurvivalMenu;
	private enum SubMode
	{
		Loading,
		ShowSignedOutMessage,
		ShowDemoEndedMessage,
		PressStart,
		PressStartWaitForGamer,
		PressStartWaitForDevice,
		MainMenu,
		OptionsMenu,
		SurvivalMenu,
		SurvivalScores,
		CharacterSelect,
		Credits,
		NewGameOverwriteConfirm,
		TrialVersionErrorMessage,
		ConfirmExitToDash
	};
	public bool m_WasPlayerJustSignedOut;
	public bool m_HasDemoJustEnded;
	private SubMode m_SubMode;
	private float m_SubModeStartTime;
	private const float SHOW_SIGNED_OUT_MESSAGE_TIME = 3.0f;
	private IAsyncResult m_AsyncResult;
	private bool m_IsNewProfile;
	private PlayerCharacter m_PlayerCharacter;
	private ContentManager m_ContentManager;
	private FrontendCity m_City;
	private GuiCurvedWindow m_Title;
	private TALDEVANString m_TitleString;
	#endregion

	#region Private Static Member Variables.
	private static Vector2 MAIN_MENU_POS = new Vector2( 850, 240 );
	private static Vector2 TITLE_WINDOW_POS_CENTRE = new Vector2( 200, 150 );
	private static Vector2 TITLE_WINDOW_SIZE = new Vector2( 150, 30 );
	private static float TITLE_TEXT_POS_X = 25.0f;
	private static float TITLE_TEXT_POS_Y = 30.0f;
	#endregion

	/// <summary>
	/// Constructor.
	/// </summary>
	public GameModeFrontend()
	{
		m_MainMenu = new TALDEVANMenu();
		m_MainMenu.AddMenuOption( "New Story" );
		m_MainMenu.AddMenuOption( "Continue Story" );
		m_MainMenu.AddMenuOption( "Survival" );
		m_MainMenu.AddMenuOption( "Options" );
		m_MainMenu.AddMenuOption( "Credits" );
		m_MainMenu.AddMenuOption( "Exit" );
		m_MainMenu.SetPos( MAIN_MENU_POS );

		m_OptionsMenu = new TALDEVANMenu();
		m_OptionsMenu.AddMenuOption( "Draw Grid" );
		m_OptionsMenu.AddMenuOption( "Vibration" );

		m_SurvivalMenu = new TALDEVANMenu();
		m_SurvivalMenu.AddMenuOption( "New Game" );
		m_SurvivalMenu.AddMenuOption( "View Highscores" );

		m_Title = new GuiCurvedWindow();
		m_TitleString = new TALDEVANString();

		m_City = new FrontendCity();

		// Until a profile is loaded the game counts as new, so Continue Story starts disabled.
		m_IsNewProfile = true;
		m_MainMenu.SetOptionEnabled( "Continue Story", false );

		m_WasPlayerJustSignedOut = false;
		m_HasDemoJustEnded = false;
	}

	/// <summary>
	/// Initialise the game mode.  Can do synchronous content loading here.
	/// </summary>
	/// <param name="content">Content manager.</param>
	public override void Initialise( ContentManager content )
	{
		TALDEVANLogger.Log( LogType.Info, "Initialising GameModeFrontend" );

		BaseInitialise( content );

		m_SubMode = SubMode.Loading;
		m_SubModeStartTime = Time.GetTime();

		m_PlayerCharacter = PlayerCharacter.Paul;

		m_ContentManager = content;
		Fade.StartFadeIn( 1.0f );
		SetContentLoaded( false );
		StartLoadingScreen();
		// Loading runs on a thread-pool worker while the loading screen draws; Update stays in
		// Loading until SetContentLoaded( true ) is called at the end of LoadContentThreaded.
		System.Threading.ThreadPool.QueueUserWorkItem( LoadContentThreaded );
		System.Threading.Thread.Sleep( 1 );		// Required for threaded content loading to work.
	}

	/// <summary>
	/// Load content on a thread in response to Initialise().
	/// </summary>
	public override void LoadContentThreaded( System.Object state )
	{
		BaseLoadContentThreaded( state );

		AudioManager.SetMusic( "EchoesOfThePast" );
		AudioManager.SetMusicVolume( 1.0f );

		// The loader thread is pinned to hardware thread 4, an Xbox 360 only call, so it does not
		// compete with the main thread.
		System.Threading.Thread.CurrentThread.SetProcessorAffinity( new int[] { 4 } );
		System.Threading.Thread.Sleep( 1 );

		// Without a delay here, the initial menu options aren't drawn on screen,
		// and will instead sometimes pop up clumsily half-way through the menu animation.
		System.Threading.Thread.Sleep( 500 );

		// Whatever level was last played is unloaded before the frontend city and characters are
		// added to the same managers.
		Camera.StopFocusChecks();
		PopulationManager.UnloadLevel();
		CoverManager.UnloadLevel();
		VehicleManager.UnloadLevel();

		m_City.Load( s_ContentManager );

		// Preload the tank mesh, as it is needed for showing drawing the immediate neighbourhood.
		Mesh tankMesh = new Mesh( 0.000001f );
		// Loading and then unloading the mesh at once warms the content cache, so later use is not
		// delayed.
		tankMesh.Load( s_ContentManager, "Vehicles\\Tank2_Lod0,Vehicles\\Tank2_Lod1,Vehicles\\Tank2_Lod2,Vehicles\\Tank2_Lod3" );
		tankMesh.Unload();
		tankMesh = null;

		// The floor will always be visible.
		Floor.Visible = true;

		// Create Paul and Lina, so we can see them on the character select screen.
		PopulationManager.AddCharacter( new GridCharacterDef( "Paul", "Paul", 0, new GridPosition( -1, 0 ), Alliance.Player, false, false, 0 ) );
		PopulationManager.AddCharacter( new GridCharacterDef( "Lina", "BWom0002", 0, new GridPosition( 1, 0 ), Alliance.Player, false, false, 0 ) );
		System.Collections.Generic.List<GridCharacter> allCharacters = PopulationManager.GetAllCharacters();
		foreach( GridCharacter character in allCharacters )
		{
			character.GetMesh().Visible = false;
		}

		// Set up the camera, so we can set menu positions.
		TweeningCameraView startView = new TweeningCameraView( -9.69f, 1.41f, 20.57f, 55.29f, 31.07f, 0.0f );
		TweeningCamera tc = CameraManager.s_TweeningCamera;
		tc.ClearViews();
		tc.AddCameraView( new TweeningCameraView( -12.57f, 3.89f, 0.62f, 137.7f, 49.91f, 0.0f ) );
		tc.AddCameraView( new TweeningCameraView( -9.51f, 21.65f, -0.61f, 133.75f, 8.36f, 0.0f ) );
		tc.AddCameraView( new TweeningCameraView( -15.91f, 32.92f, 18.84f, 67.04f, 15.2f, 0.0f ) );
		tc.AddCameraView( new TweeningCameraView( -25.53f, 0.9f, 25.78f, -0.14f, 41.6f, 0.0f ) );
		tc.AddCameraView( new TweeningCameraView( -10.51f, 13.57f, 26f, 87.1f, 11.98f, 0.0f ) );
		// The start view is added last and looping is on, so the tour cycles back to where it
		// began.
		tc.AddCameraView( startView );
		tc.SetStartView( startView );
		tc.SetLoop( true );
		tc.SetMinMaxTweenTime( 8.0f, 30.0f );

		// Set up the title window.
		m_Title.SetAttachSide( GuiCurvedWindow.AttachSide.Left );
		m_Title.SetPositionCentre( TITLE_WINDOW_POS_CENTRE );
		m_Title.SetSizeInner( TITLE_WINDOW_SIZE );
		m_Title.SetAnimationProgression( 0.0f );

		// Set the menus to be off-screen.
		m_MainMenu.SetProgression( 0.0f );
		m_OptionsMenu.SetProgression( 0.0f );
		m_SurvivalMenu.SetProgression( 0.0f );

		// The collection runs before content is marked loaded, so garbage from loading is cleared
		// before the menus start.
		GC.Collect();

		TALDEVANLogger.Log( LogType.Info, "GameModeFrontend load complete" );
		SetContentLoaded( true );
	}

	/// <summary>
	/// Is the game mode still loading ?
	/// </summary>
	public override bool IsLoading()
	{
		if( m_SubMode == SubMode.Loading )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Deinitialise.  Can do synchronous unloading here.
	/// </summary>
	public override void Deinitialise()
	{
		m_City.Unload();

		SetContentLoaded( false );

		m_SubMode = SubMode.Loading;
		m_SubModeStartTime = Time.GetTime();

		base.Deinitialise();

		AudioManager.ClearMusic();
	}

	/// <summary>
	/// Update the game mode.  Is called every update, even during
	/// loading.
	/// </summary>
	public override void Update()
	{
		base.Update();

		// While content is still loading on the worker thread, nothing else may run, because the
		// menus, city and characters are only set up once LoadContentThreaded reaches
		// SetContentLoaded( true ).
		if( ( m_SubMode == SubMode.Loading ) && ( !IsContentLoaded() ) )
		{
			return;
		}

		switch( m_SubMode )
		{
			case SubMode.Loading:
				if( IsContentLoaded() )
				{
					// All three menus are reset to inactive and off-screen here, so returning to
					// the frontend after play or a sign-out always starts from the same hidden
					// state.
					m_MainMenu.SetActive( false );
					m_MainMenu.SetProgression( 0.0f );
					m_OptionsMenu.SetActive( false );
					m_OptionsMenu.SetProgression( 0.0f );
					m_SurvivalMenu.SetActive( false );
					m_SurvivalMenu.SetProgression( 0.0f );

					// A sign-out notice takes priority over a demo-ended notice; each flag is
					// cleared as it is consumed so the message shows only once.
					if( m_WasPlayerJustSignedOut )
					{
						m_WasPlayerJustSignedOut = false;
						m_SubMode = SubMode.ShowSignedOutMessage;
						m_SubModeStartTime = Time.GetTime();
						GuiManager.GetConfirmComponent().Show( "The current player was signed out and you have been returned" +
						                                      " to the main menu.", false, false );

						Fade.StartFadeIn( 0.5f );
					}
					else if( m_HasDemoJustEnded )
					{
						m_HasDemoJustEnded = false;
						m_SubMode = SubMode.ShowDemoEndedMessage;
						m_SubModeStartTime = Time.GetTime();
						GuiManager.GetConfirmComponent().Show( "Thanks for playing the Miasma demo!  To get access to more missions, save your" +
						                                      " progress, and to access survival mode, purchase the full version of the game from" +
						                                      " http://www.studio.example.", true, false );
						Fade.StartFadeIn( 0.5f );
					}
					else
					{
						m_SubMode = SubMode.PressStart;
						m_SubModeStartTime = Time.GetTime();

						Fade.StartFadeIn( 3.0f );
					}

					// Clearing the controlling player lets any controller claim the game again at
					// the Press Start screen.
					InputManager.ClearControllingPlayerIndex();
				}
				break;

			case SubMode.ShowSignedOutMessage:
			{
				if( GuideWrapper.IsVisible() )
				{
					// Reset OK time, in case we end up back here after XMB was cancelled.
					m_SubModeStartTime = Time.GetTime();
				}

				// The sign-out message closes itself after SHOW_SIGNED_OUT_MESSAGE_TIME seconds, 3
				// in all, counted from the last moment the Guide was hidden.
				if( Time.GetTime() > m_SubModeStartTime + SHOW_SIGNED_OUT_MESSAGE_TIME )
				{
					GuiManager.GetConfirmComponent().Hide();

					m_SubMode = SubMode.PressStart;
					m_SubModeStartTime = Time.GetTime();
				}
				break;
			}

			case SubMode.ShowDemoEndedMessage:
			{
				if( GuideWrapper.IsVisible() )
				{
					// Reset OK time, in case we end up back here after XMB was cancelled.
					m_SubModeStartTime = Time.GetTime();
				}

				// Unlike the sign-out message, the demo-ended message waits until the player
				// dismisses the confirm box.
				if( !GuiManager.GetConfirmComponent().IsActive() )
				{
					m_SubMode = SubMode.PressStart;
					m_SubModeStartTime = Time.GetTime();
				}
				break;
			}

			case SubMode.PressStart:
				if( InputManager.GetHasAnyControllerPressedAOrStart() )
				{
					// Order matters: a missing gamer is handled first, then trial mode, then the
					// guest account, and only a signed-in full-version non-guest reaches the
					// storage device selector.
					if( !GuideWrapper.IsGamerValid() )
					{
						// In start screen, waiting for A to be pressed, so display account selector.
						GuideWrapper.ShowSignInUI( 1, true );

						m_SubMode = SubMode.PressStartWaitForGamer;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
					// If in trial mode, then the player can't save their game progress, so
					// we force them into the main menu ( no survival mode ).
					else if( GuideWrapper.IsTrialMode() )
					{
						// We shouldn't ever hit this in a public retail build of the game, as the shipped
						// version should be full version anyway.

						// Create a new profile because we're starting a new game.
						// This just loads an empty profile into the current profile slot.
						// No saving occurs until the player does so in game.
						Profile.Init();

						m_MainMenu.SetActive( true );
						m_SubMode = SubMode.MainMenu;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );

						m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );
						m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );
					}
					// The guest account can never save or load, so it makes no sense to select
					// a storage device.
					else if( GuideWrapper.IsGamerGuest() )
					{
						// Act like the storage device was selected, as we need to do this for the guest account.
						m_IsNewProfile = true;
						m_MainMenu.SetOptionEnabled( "Continue Story", false );

						// Create a new profile because we're starting a new game.
						// This just loads an empty profile into the current profile slot.
						// No saving occurs until the player does so in game.
						Profile.Init();

						m_MainMenu.SetCurrentOption( "New Story" );
						m_MainMenu.SetActive( true );
						m_SubMode = SubMode.MainMenu;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );

						m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );
						m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );
					}
					else if( !GuideWrapper.IsVisible() )
					{
						// In start screen, waiting for A to be pressed, so display media selector.
						m_AsyncResult = GuideWrapper.BeginShowStorageDeviceSelector();

						m_SubMode = SubMode.PressStartWaitForDevice;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// We don't use the standard lerp here, as we want slower movement,
				// to make it look like a slow but steady flow when scrolling.
				m_Title.LerpToAnimationProgression( 0.0f );

				m_City.Update();

				GraphicsManager.GetDoFComponent().SetDoFParameters( 10.0f, 10.0f, 0.65f );
				break;

			case SubMode.PressStartWaitForGamer:
				// Nothing is decided while the sign-in Guide is still open; once it closes, the
				// result of the sign-in picks the next step.
				if( !GuideWrapper.IsVisible() )
				{
					if( !GuideWrapper.IsGamerValid() )
					{
						m_MainMenu.SetActive( false );
						m_SubMode = SubMode.PressStart;
						m_SubModeStartTime = Time.GetTime();

						InputManager.ClearControllingPlayerIndex();

						AudioManager.PlaySoundEffect( "UI_Cancel" );
					}
					else if( GuideWrapper.IsGamerGuest() || GuideWrapper.IsTrialMode() )
					{
						// Act like the storage device was selected, as we need to do this for the guest account.
						m_IsNewProfile = true;
						m_MainMenu.SetOptionEnabled( "Continue Story", false );

						// Create a new profile because we're starting a new game.
						// This just loads an empty profile into the current profile slot.
						// No saving occurs until the player does so in game.
						Profile.Init();

						m_MainMenu.SetCurrentOption( "New Story" );
						m_MainMenu.SetActive( true );
						m_SubMode = SubMode.MainMenu;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );

						m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );
						m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );
					}
					else
					{
						m_AsyncResult = GuideWrapper.BeginShowStorageDeviceSelector();
						m_SubMode = SubMode.PressStartWaitForDevice;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// We don't use the standard lerp here, as we want slower movement,
				// to make it look like a slow but steady flow when scrolling.
				m_Title.LerpToAnimationProgression( 0.0f );

				m_City.Update();

				GraphicsManager.GetDoFComponent().SetDoFParameters( 10.0f, 10.0f, 0.65f );
				break;

			case SubMode.PressStartWaitForDevice:
				// The device selector is asynchronous, so this state polls the IAsyncResult every
				// frame until it completes.
				if( m_AsyncResult.IsCompleted )
				{
					StorageDevice tempDevice = GuideWrapper.EndShowStorageDeviceSelector( m_AsyncResult );
					// The chosen device is set on Profile before loading, since Profile.Load reads
					// from it.
					Profile.SetStorageDevice( tempDevice );

					// Attempt load.
					if( Profile.Load() )
					{
						m_IsNewProfile = false;
						m_MainMenu.SetOptionEnabled( "Continue Story", true );
						m_MainMenu.SetCurrentOption( "Continue Story" );
					}
					else
					{
						m_IsNewProfile = true;
						m_MainMenu.SetOptionEnabled( "Continue Story", false );

						// Create a new profile because we're starting a new game.
						// This just loads an empty profile into the current profile slot.
						// No saving occurs until the player does so in game.
						Profile.Init();

						m_MainMenu.SetCurrentOption( "New Story" );
					}

					// We need to have tried to load the profile so we have a name to highscore under.
					if( Profile.IsCurrentStorageDeviceValid() )
					{
						// Load highscores.
                        Highscores2.Storage.Instance.SetDevice( tempDevice );
                        Highscores2.Storage.Instance.StartLoading();

						// If user doesn't have gold membership, we don't want to send them any highscores
						// online as we can't verify they are who they say they are.
						bool canPlayOnline = GuideWrapper.CanSignedInGamerPlayMultiplayer();

						// The static flag makes highscore sharing start at most once per run, even
						// if the player goes back to Press Start and chooses a device again.
						if( canPlayOnline && !s_StartedSharingHighscores )
						{
							s_StartedSharingHighscores = true;
                            Highscores2.Network.Instance.ShareSomeHighscores();
						}
					}

					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();

					m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );
					m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );

					// A and start are pressed to confirm the device.
					InputManager.PreventButtonFromBeingPressedUntilReleased( Buttons.A );
					InputManager.PreventButtonFromBeingPressedUntilReleased( Buttons.Start );
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// We don't use the standard lerp here, as we want slower movement,
				// to make it look like a slow but steady flow when scrolling.
				m_Title.LerpToAnimationProgression( 0.0f );

				m_City.Update();
				break;

			case SubMode.MainMenu:
				m_Title.LerpToAnimationProgression( 0.0f );
				GraphicsManager.GetDoFComponent().SetDoFParameters( 10.0f, 10.0f, 0.65f );

				m_City.Update();

				// If the user selects one of the menu items, then do something.
				if( InputManager.WasActionJustPressed( InputManager.eAction.Select ) ||
				    m_MainMenu.WasItemSelected() )
				{
					TALDEVANString option = m_MainMenu.GetCurrentMenuOption();

					if( option.Equals( "New Story" ) )
					{
						// If there is no game save, start a new game right away.
						if( m_IsNewProfile )
						{
							StartNewGame();
						}
						// Otherwise we should ask the player if they are sure.
						else
						{
							GuiManager.GetConfirmComponent().Show( Text.GetNewString( "Starting a new game will overwrite your current game.  " +
							    "Are you sure you want to proceed?" ), true, true );

							m_MainMenu.SetActive( false );
							m_SubMode = SubMode.NewGameOverwriteConfirm;
							m_SubModeStartTime = Time.GetTime();
						}

						AudioManager.PlaySoundEffect( "UI_Select" );
					}
					else if( option.Equals( "Continue Story" ) )
					{
						GameModeManager.SetCurrentMode( GameModeManager.s_HeadQuartersMode );

						// Lets the GameModeHeadquarters know that it's the first time
						// it's loaded.
						GameModeHeadquarters.s_JustLoadedProfile = true;

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
					else if( option.Equals( "Survival" ) )
					{
						// Make the user start the game from level 1 first, and don't let
						// them play survival mode without this.
						if( m_IsNewProfile )
						{
							GuiManager.GetConfirmComponent().Show( "Survival mode is available after you have started story mode and created a game save.", true, false );
							m_MainMenu.SetActive( false );
							m_SubMode = SubMode.TrialVersionErrorMessage;
							m_SubModeStartTime = Time.GetTime();

							AudioManager.PlaySoundEffect( "UI_Confirm" );
						}
						else
						{
							m_MainMenu.SetActive( false );
							m_SurvivalMenu.SetActive( true );
							m_TitleString.Set( "Survival" );
							m_Title.SetAnimationProgression( 0.0f );

							m_SubMode = SubMode.SurvivalMenu;
							m_SubModeStartTime = Time.GetTime();

							AudioManager.PlaySoundEffect( "UI_Confirm" );
						}
					}
					else if( option.Equals( "Options" ) )
					{
						m_MainMenu.SetActive( false );
						m_OptionsMenu.SetActive( true );
						m_TitleString.Set( "Options" );
						m_Title.SetAnimationProgression( 0.0f );

						m_SubMode = SubMode.OptionsMenu;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
					else if( option.Equals( "Credits" ) )
					{
						StartCredits();

						m_MainMenu.SetActive( false );
						m_SubMode = SubMode.Credits;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
					else if( option.Equals( "Exit" ) )
					{
						GuiManager.GetConfirmComponent().Show( "Are you sure you want to exit the game and return to the Xbox Dashboard?", true, true );

						m_SubMode = SubMode.ConfirmExitToDash;
						m_SubModeStartTime = Time.GetTime();

						m_MainMenu.SetActive( false );

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}
				else if( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					m_MainMenu.SetActive( false );
					m_SubMode = SubMode.PressStart;
					m_SubModeStartTime = Time.GetTime();

					InputManager.ClearControllingPlayerIndex();

					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// Main menu.
				GuiManager.GetPromptComponent().SetPrompt( "A", "Select" );
				GuiManager.GetPromptComponent().SetPrompt( "B", "Back" );
				break;

			case SubMode.OptionsMenu:
				m_Title.LerpToAnimationProgression( 1.0f );

				m_City.Update();

				// If the user selects one of the menu items, then do something.
				if( InputManager.WasActionJustPressed( InputManager.eAction.Select ) ||
				    m_OptionsMenu.WasItemSelected() )
				{
					TALDEVANString option = m_OptionsMenu.GetCurrentMenuOption();

					if( option.Equals( "Draw Grid" ) )
					{
						// The toggle changes only the profile held in memory; nothing here saves
						// it.
						Profile.GetCurrentProfile().m_DrawGrid = !Profile.GetCurrentProfile().m_DrawGrid;
						m_OptionsMenu.GetMenuOption( "Draw Grid" ).SetInfo( Profile.GetCurrentProfile().m_DrawGrid ? "On" : "Off" );

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
					else if( option.Equals( "Vibration" ) )
					{
						Profile.GetCurrentProfile().m_Vibration = !Profile.GetCurrentProfile().m_Vibration;
						m_OptionsMenu.GetMenuOption( "Vibration" ).SetInfo( Profile.GetCurrentProfile().m_Vibration ? "On" : "Off" );

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}
				else if( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					m_OptionsMenu.SetActive( false );
					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();

					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// Options menu.
				GuiManager.GetPromptComponent().SetPrompt( "A", "Select" );
				GuiManager.GetPromptComponent().SetPrompt( "B", "Back" );
				break;

			case SubMode.SurvivalMenu:
				m_Title.LerpToAnimationProgression( 1.0f );

				m_City.Update();

				// If the user selects one of the menu items, then do something.
				if( InputManager.WasActionJustPressed( InputManager.eAction.Select ) ||
				    m_SurvivalMenu.WasItemSelected() )
				{
					TALDEVANString option = m_SurvivalMenu.GetCurrentMenuOption();

					if( option.Equals( "New Game" ) )
					{
						GameModeManager.SetCurrentMode( GameModeManager.s_SurvivalGameMode );
						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
					else if( option.Equals( "View Highscores" ) )
					{
						// Make sure no pending score being played for is set.
						GuiManager.GetHighscoresComponent().SetPlayersLastScore( -1 );
						GuiManager.GetHighscoresComponent().Show();

						m_SurvivalMenu.SetActive( false );
						m_SubMode = SubMode.SurvivalScores;
						m_SubModeStartTime = Time.GetTime();

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}
				else if( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					m_SurvivalMenu.SetActive( false );
					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();

					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// Survival menu.
				GuiManager.GetPromptComponent().SetPrompt( "A", "Select" );
				GuiManager.GetPromptComponent().SetPrompt( "B", "Back" );
				break;

			case SubMode.SurvivalScores:
				m_Title.LerpToAnimationProgression( 0.0f );

				m_City.Update();
				
				// Once the highscores have been closed, go back to the survival menu.
				if( !GuiManager.GetHighscoresComponent().IsActive() )
				{
					m_TitleString.Set( "Survival" );
					m_Title.SetAnimationProgression( 0.0f );
					m_SurvivalMenu.SetActive( true );
					m_SubMode = SubMode.SurvivalMenu;
					m_SubModeStartTime = Time.GetTime();
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();

				// Highscores.
				GuiManager.GetPromptComponent().SetPrompt( "A", "Continue" );
				GuiManager.GetPromptComponent().SetPrompt( "B", "Continue" );
				GuiManager.GetPromptComponent().SetPrompt( "RB", "Page Down" );
				GuiManager.GetPromptComponent().SetPrompt( "LB", "Page Up" );
				break;

			case SubMode.CharacterSelect:
				// Select or a left click commits the shown character into a freshly initialised
				// profile, which drops any loaded progress, before play mode starts.
				if( InputManager.WasActionJustPressed( InputManager.eAction.Select ) ||
				    GuiManager.GetMouseComponent().WasLeftButtonJustClicked() )
				{
					// Create a new profile because we're starting a new game.
					// This just loads an empty profile into the current profile slot.
					// No saving occurs until the player does so in game.
					Profile.Init();

					Profile.GetCurrentProfile().m_PlayerCharacter = m_PlayerCharacter;

					GraphicsManager.GetBloomComponent().m_DoEffect = true;
					GraphicsManager.GetLensFlareComponent().m_DoEffect = true;
					GameModeManager.SetCurrentMode( GameModeManager.s_PlayGameMode );
					AudioManager.PlaySoundEffect( "UI_Confirm" );
				}
				else if( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					// Go back to main menu.
					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();
					Fade.StartFadeIn( 1.0f );

					Lighting.RestoreDefaultLighting();
					PopulationManager.GetCharacter( "Paul" ).GetMesh().Visible = false;
					PopulationManager.GetCharacter( "Lina" ).GetMesh().Visible = false;
					Floor.Visible = true;
					Skybox.Visible = true;
					GraphicsManager.GetBloomComponent().m_DoEffect = true;
					GraphicsManager.GetLensFlareComponent().m_DoEffect = true;
					CameraManager.SetCurrentCamera( CameraManager.s_TweeningCamera );

					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}
				else if( InputManager.WasActionJustPressed( InputManager.eAction.Left ) ||
					     InputManager.WasActionJustPressed( InputManager.eAction.Right ) ||
				         InputManager.WasActionJustPressed( InputManager.eAction.NextTarget ) ||
				         InputManager.WasActionJustPressed( InputManager.eAction.PreviousTarget ) ||
				         GuiManager.GetMouseComponent().WasMouseWheelWheeledUp() ||
				         GuiManager.GetMouseComponent().WasMouseWheelWheeledDown() )
				{
					if( m_PlayerCharacter == PlayerCharacter.Paul )
					{
						m_PlayerCharacter = PlayerCharacter.Lina;
					}
					else
					{
						m_PlayerCharacter = PlayerCharacter.Paul;
					}
					AudioManager.PlaySoundEffect( "UI_Select" );
				}

				// Spin the grid camera.
				CameraManager.s_GridCamera.SetFocusDistance( 1.0f );
				// The turntable turns at 32 degrees per second of game time; after 10 seconds, for
				// example, the rotation is 320 degrees.
				CameraManager.s_GridCamera.SetRotationDegrees( Time.GetTime() * 32.0f );
				CameraManager.s_GridCamera.ClearScrollOffset();

				// Set up DoFCamera using the appropriate character.
				Vector3 focusPoint = Vector3.Zero;
				if( m_PlayerCharacter == PlayerCharacter.Paul )
				{
					focusPoint = PopulationManager.GetCharacter( "Paul" ).GetMesh().GetTransformedBoundingSphere().Center;
				}
				else
				{
					focusPoint = PopulationManager.GetCharacter( "Lina" ).GetMesh().GetTransformedBoundingSphere().Center;
				}
				// Depth of field focuses at the distance from the camera to the highlighted
				// character's bounding-sphere centre, so the other character goes soft.
				float focusDistance = ( CameraManager.GetCurrentCamera().GetPosition() - focusPoint ).Length();
				float focusRange = 1.0f;
				float blurFactor = 1.0f;
				GraphicsManager.GetDoFComponent().SetDoFParameters( focusDistance, focusRange, blurFactor );

				GuiManager.GetPromptComponent().ClearAllPrompts();
				GuiManager.GetPromptComponent().SetPrompt( "A", "Select" );
				GuiManager.GetPromptComponent().SetPrompt( "B", "Cancel" );

				m_Title.LerpToAnimationProgression( 1.0f );
				break;

			case SubMode.Credits:
				m_Title.LerpToAnimationProgression( 0.0f );

				// Cancel skips to the same return path as finished credits.
				bool movingOn = HaveCreditsFinished();
				if( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					AudioManager.PlaySoundEffect( "UI_Cancel" );
					movingOn = true;
				}

				if( movingOn )
				{
					// Credits finished, return to main menu.
					Fade.StartFadeIn( 1.0f );
					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();
				}

				GuiManager.GetPromptComponent().ClearAllPrompts();
				GuiManager.GetPromptComponent().SetPrompt( "B", "Skip" );

				m_City.Update();
				break;

			case SubMode.NewGameOverwriteConfirm:
				m_City.Update();

				// The response is polled each frame; while it is still None the state keeps
				// waiting.
				if( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
				{
					// Start a new game.
					StartNewGame();

					AudioManager.PlaySoundEffect( "UI_Confirm" );
				}
				else if( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel )
				{
					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();

					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}

				m_Title.LerpToAnimationProgression( 0.0f );
				break;

			case SubMode.TrialVersionErrorMessage:
				m_City.Update();

				// Any response, confirm or cancel, returns to the main menu.
				if( GuiManager.GetConfirmComponent().GetResponse() != ConfirmComponent.Response.None )
				{
					// Go back to the main menu.
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();
					m_MainMenu.SetActive( true );

					AudioManager.PlaySoundEffect( "UI_Confirm" );
				}

				m_Title.LerpToAnimationProgression( 0.0f );
				break;

			case SubMode.ConfirmExitToDash:
				m_City.Update();

				if( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
				{
					MiasmaGame.s_Instance.ExitGame();

					AudioManager.PlaySoundEffect( "UI_Confirm" );
				}
				else if( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel )
				{
					// Go back to the main menu.
					m_MainMenu.SetActive( true );
					m_SubMode = SubMode.MainMenu;
					m_SubModeStartTime = Time.GetTime();

					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}

				m_Title.LerpToAnimationProgression( 0.0f );
				break;
		}

		// The purchase hint shows only in menu and score screens; every other state, including
		// Press Start and character select, hides it.
		switch( m_SubMode )
		{
			case SubMode.MainMenu:
			case SubMode.OptionsMenu:
			case SubMode.SurvivalMenu:
			case SubMode.SurvivalScores:
			case SubMode.TrialVersionErrorMessage:
				GuiManager.GetPurchaseHintComponent().SetEnabled( true );
				break;

			default:
				GuiManager.GetPurchaseHintComponent().SetEnabled( false );
				break;
		}

		// All menus are updated every frame even when inactive, so their slide-out animations can
		// finish.
		m_MainMenu.Update();
		m_OptionsMenu.Update();
		m_SurvivalMenu.Update();
	}

	/// <summary>
	/// Starts a new single player game, from the first level.
	/// </summary>
	public virtual void StartNewGame()
	{
		m_MainMenu.SetActive( false );
		m_SubMode = SubMode.CharacterSelect;
		m_SubModeStartTime = Time.GetTime();
		Fade.StartFadeIn( 1.0f );

		// Set up lighting for character select screen.
		Lighting.SetLight1Direction( new Vector3( -3.8f, -1.3f, -3.6f ) );
		Lighting.SetLight1Colour( new Vector3( 0.66f, 0.6f, 0.71f ) );
		Lighting.SetLight2Direction( new Vector3( -1.4f, 3.3f, -1.5f ) );
		Lighting.SetLight2Colour( new Vector3( 0.25f, 0.19f, 0.18f ) );
		Lighting.SetAmbientColour( 0.3f );

		PopulationManager.GetCharacter( "Paul" ).GetMesh().Visible = true;
		PopulationManager.GetCharacter( "Lina" ).GetMesh().Visible = true;

		// Set up the camera.
		CameraManager.s_GridCamera.SetRotationDegrees( 0 );
		CameraManager.s_GridCamera.SetFocusDistance( 1.0f );
		// The first highlighted character is picked at random each time.
		if( RandomNG.GetBool() )
		{
			m_PlayerCharacter = PlayerCharacter.Paul;
		}
		else
		{
			m_PlayerCharacter = PlayerCharacter.Lina;
		}
		CameraManager.SetCurrentCamera( CameraManager.s_GridCamera );

		// Don't show the normal background.
		Floor.Visible = false;
		Skybox.Visible = false;
		GraphicsManager.GetLensFlareComponent().m_DoEffect = false;

		m_TitleString.Set( "Select Character:" );
	}

	/// <summary>
	/// Draw the 2d content of the game mode.
	/// </summary>
	public override void Draw()
	{
		base.Draw();

		Color loadingColour = new Color( 240, 50, 50, 255 );

		switch( m_SubMode )
		{
			case SubMode.Loading:
			{
				// Draw a black background while we wait for things to load.
				Primitives2D.AddBar( Vector2.Zero, GraphicsManager.GetScreenSize(), Color.Black );
				break;
			}

			case SubMode.PressStart:
			{
				m_City.DrawOpaque();

				Vector2 screenCentre = GraphicsManager.GetScreenSize() / 2.0f;

				// Animate the position of the logo so it starts at the bottom
				// and moves towards the screen.
				float time = Time.GetTime() - m_SubModeStartTime;
				// The logo slides in over 1 second from when the state began; half a second in,
				// the progress is 0.5.
				const float animTime = 1.0f;
				float animProgress = time / animTime;
				animProgress = MathHelper.Clamp( animProgress, 0, 1 );

				DrawGameLogo( GraphicsManager.GetScreenSize() / 2.0f, animProgress );

				// Press start.
				TALDEVANString pressStart = Text.GetNewString( "Press Start" );
				float textY = GraphicsManager.GetSafeArea().Bottom - 34;
				Text.AddShadowText( pressStart, screenCentre.X, textY, Text.FontType.GAME, Color.White, Color.Red, Text.Justification.Centre );
				break;
			}

			case SubMode.ShowSignedOutMessage:
			case SubMode.ShowDemoEndedMessage:
			case SubMode.PressStartWaitForGamer:
			case SubMode.PressStartWaitForDevice:
			case SubMode.MainMenu:
			{
				m_City.DrawOpaque();

				const float animTime = 1.0f;
				float animProgress = ( Time.GetTime() - m_SubModeStartTime ) / animTime;
				animProgress = MathHelper.Clamp( animProgress, 0, 1 );

				DrawGameLogo( new Vector2( 300, 250 ), animProgress );
				
				break;
			}

			case SubMode.OptionsMenu:
			case SubMode.SurvivalMenu:
			case SubMode.SurvivalScores:
			{
				m_City.DrawOpaque();
				
				break;
			}

			case SubMode.Credits:
			{
				m_City.DrawOpaque();
				DrawCredits();
				break;
			}

			case SubMode.NewGameOverwriteConfirm:
			case SubMode.TrialVersionErrorMessage:
			case SubMode.ConfirmExitToDash:
			{
				m_City.DrawOpaque();
				break;
			}
		}

		// Menus and titles.
		m_MainMenu.Draw();
		m_OptionsMenu.Draw();
		m_SurvivalMenu.Draw();
		m_Title.Draw();

		// Draw title text after window and menus.
		if( m_Title.GetAnimationProgression() > 0.01f )
		{
			Vector2 topLeftPos = m_Title.GetTopLeftPosition();
			Text.AddText( m_TitleString, topLeftPos.X + TITLE_TEXT_POS_X, topLeftPos.Y + TITLE_TEXT_POS_Y, Text.FontType.GAME, Color.White );
		}
	}
	
	/// <summary>
	/// Draw the transparent 3d content of the game mode.
	/// </summary>
	public override void DrawTransparent()
	{
		base.DrawTransparent();

		switch( m_SubMode )
		{
			case SubMode.ShowSignedOutMessage:
			case SubMode.ShowDemoEndedMessage:
			case SubMode.PressStart:
			case SubMode.PressStartWaitForGamer:
			case SubMode.PressStartWaitForDevice:
			case SubMode.MainMenu:
			case SubMode.OptionsMenu:
			case SubMode.SurvivalMenu:
			case SubMode.SurvivalScores:
			{
				m_City.DrawTransparent();
				break;
			}

			case SubMode.Credits:
			{
				m_City.DrawTransparent();
				break;
			}

			case SubMode.NewGameOverwriteConfirm:
			case SubMode.TrialVersionErrorMessage:
			case SubMode.ConfirmExitToDash:
			{
				m_City.DrawTransparent();
				break;
			}
		}
	}

	/// <summary>
	/// Draw the shadowed 3d content of the game mode.
	/// </summary>
	public override void DrawShadows()
	{
		base.DrawShadows();

		switch( m_SubMode )
		{
			case SubMode.ShowSignedOutMessage:
			case SubMode.ShowDemoEndedMessage:
			case SubMode.PressStart:
			case SubMode.PressStartWaitForGamer:
			case SubMode.PressStartWaitForDevice:
			case SubMode.MainMenu:
			case SubMode.OptionsMenu:
			case SubMode.SurvivalMenu:
			case SubMode.SurvivalScores:
			{
				m_City.DrawShadows();
				break;
			}

			case SubMode.Credits:
			{
				m_City.DrawShadows();
				break;
			}

			case SubMode.NewGameOverwriteConfirm:
			case SubMode.TrialVersionErrorMessage:
			case SubMode.ConfirmExitToDash:
			{
				m_City.DrawShadows();
				break;
			}
		}
	}

	/// <summary>
	/// Get the mesh extents, so the DoF camera knows what to focus on.
	/// </summary>
	/// <returns>Mesh extents.</returns>
	public override BoundingBox GetMeshExtents()
	{
		if( m_SubMode == SubMode.CharacterSelect )
		{
			// Both characters are merged so the depth of field covers Paul and Lina together, then
			// the box is scaled with the factor 5.5 to give the focus some margin around them.
			BoundingBox extents = PopulationManager.GetCharacter( "Paul" ).GetMesh().GetTransformedBoundingBox();
			extents = BoundingBox.CreateMerged( extents, PopulationManager.GetCharacter( "Lina" ).GetMesh().GetTransformedBoundingBox() );
			extents = MathUtils.ScaleTo( extents, 5.5f );
			return extents;
		}
		else
		{
			// Outside character select the focus extents come from the city buildings that form
			// the backdrop.
			return m_City.GetBuildingsMeshExtents();
		}
	}

	/// <summary>
	/// Get the cursor position, so the DoF camera knows what to focus on.
	/// </summary>
	/// <returns>Cursor position.</returns>
	public override GridPosition? GetCursorPosition()
	{
		// A cursor position exists only on character select, where it follows whichever character
		// is highlighted; every other sub-mode returns null.
		if( m_SubMode == SubMode.CharacterSelect )
		{
			if( m_PlayerCharacter == PlayerCharacter.Paul )
			{
				return PopulationManager.GetCharacter( "Paul" ).GetGridPosition();
			}
			else
			{
				return PopulationManager.GetCharacter( "Lina" ).GetGridPosition();
			}
		}

		// Otherwise null.  Suppresses "not all code paths return a value" warning.
		return null;
	}
}
