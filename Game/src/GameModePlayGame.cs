/*
 * Runs one level of a turn-based grid game as a stage machine. Initialise resets per-level state
 * and queues LoadContentThreaded on the thread pool. That loader reads the level definition,
 * builds the surroundings, lighting, goals, characters, cover, vehicles and outer wall, and sets
 * the content-loaded flag as its last step. Each frame, Update moves m_CurrentStage through the
 * level intro, the player turn (select, command, items, abilities, attacks), the ally and then
 * enemy AI turns, and the results, credits or failure stages; it then refreshes prompts through
 * SetGui and sets depth of field. Draw renders the overlays for the current stage.
 * m_CurrentCharacter, the two target lists and m_PreviousStage carry state from one stage to the
 * next, so a stage must set them before the stages that read them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

public class GameModePlayGame : GameMode
{
	// ==================================================================
	// Static data
	// ==================================================================
	private const int ACTIVATE_DISTANCE = 8;

	/// <summary>
	/// Range outline colours per action type, all at full alpha. Each is passed by value to
	/// DrawRangeOutline, which overwrites the alpha of its copy with a pulsing value, so only the
	/// RGB part here shows.
	/// </summary>
	private static Color WEAPON_RANGE_COLOUR = new Color( (byte) 200, (byte) 50, (byte) 50, (byte) 255 );
	private static Color ABILITY_RANGE_COLOUR = new Color( (byte) 50, (byte) 50, (byte) 200, (byte) 255 );
	private static Color ITEM_RANGE_COLOUR = new Color( (byte) 50, (byte) 200, (byte) 50, (byte) 255 );
	/// <summary>
	/// Backing line colours drawn under the dashed range line. The light one is normal; DrawRange
	/// swaps in the dark one when the character would not have enough AP left to use the action.
	/// </summary>
	private static Color BACKING_COLOUR = new Color( (byte) 250, (byte) 250, (byte) 250, (byte) 255 );
	private static Color INVALID_BACKING_COLOUR = new Color( (byte) 25, (byte) 25, (byte) 25, (byte) 255 );

	/// <summary>
	/// Selects the colour used by DrawValidTargetList and DrawRange.
	/// </summary>
	private enum ActionType
	{
		Weapon,
		Ability,
		Item,
	}

	// Debug
	public static DebugBool s_DebugAllowControlAllCharacters = new DebugBool( "Gameplay/GameModePlayGame/DebugControlAll", false );
	/// <summary>
	/// Debug toggles read by this mode. Control-all lets Select pick, and Command attack with,
	/// characters of any alliance. Infinite AP refills a character's AP at the moment it is
	/// selected. Print-cursor-pos makes Draw show the cursor's grid coordinates.
	/// </summary>
	public static DebugBool s_DebugInvincibility = new DebugBool( "Gameplay/GameModePlayGame/DebugInvincibility", false );
	public static DebugBool s_DebugPrintCursorPos = new DebugBool( "Gameplay/GameModePlayGame/DebugPrintCursorPos", false );
	public static DebugBool s_DebugInfiniteAP = new DebugBool( "Gameplay/GameModePlayGame/DebugInfiniteAP", false );

	/// <summary>
	/// Debug menu callback that sets the ability charge of every character returned by
	/// PopulationManager to 1.0, whatever its alliance.
	/// </summary>
	public static void ChargeAbilities( DebugItem item )
	{
		foreach ( GridCharacter character in PopulationManager.GetAllCharacters() )
		{
			character.SetAbilityCharge( 1.0f );
		}
	}

	/// <summary>
	/// Refills every character's AP to its maximum, enemies included, by writing the field
	/// directly.
	/// </summary>
	public static void ChargeAP( DebugItem item)
	{
		foreach (GridCharacter character in PopulationManager.GetAllCharacters())
		{
			character.m_ActionPoints = character.m_MaxActionPoints;
		}
	}

	/// <summary>
	/// Reloads the current mode at the next level. The profile level is raised first, so the
	/// following Initialise, through LoadContentThreaded, reads the new level's data file.
	/// Deinitialise runs before Initialise to tear down the old level's GUI, conversations and
	/// surroundings.
	/// </summary>
	public static void GoToNextLevel( DebugItem item)
	{
		Profile.GetCurrentProfile().IncrementLevel();
		GameModeManager.GetCurrentMode().Deinitialise();
		GameModeManager.GetCurrentMode().Initialise( s_ContentManager );
	}

	/// <summary>
	/// Performs the same reload as GoToNextLevel, one level back.
	/// </summary>
	public static void GoToPreviousLevel( DebugItem item)
	{
		Profile.GetCurrentProfile().DecrementLevel();
		GameModeManager.GetCurrentMode().Deinitialise();
		GameModeManager.GetCurrentMode().Initialise( s_ContentManager );
	}

	public static void GoToEditor( DebugItem item )
	{
		GameModeManager.SetCurrentMode( GameModeManager.s_EditorMode );
	}

	public static void GoToPlayGame( DebugItem item )
	{
		GameModeManager.SetCurrentMode( GameModeManager.s_PlayGameMode );
	}

	/// <summary>
	/// Forwards to the current mode's DebugFinishLevel; in this mode that jumps straight to the
	/// end-of-level dialogue stage.
	/// </summary>
	public static void DebugFinishLevel( DebugItem item )
	{
		GameModeManager.GetCurrentMode().DebugFinishLevel();
	}

	/// <summary>
	/// Adds 100 experience to the current profile directly, outside the end-of-level scoring.
	/// </summary>
	public static void GiveExp( DebugItem item )
	{
		Profile.GetCurrentProfile().m_Exp += 100;
	}

	public static void GiveED( DebugItem item )
	{
		Profile.GetCurrentProfile().m_EuroDollars += 100;
	}

	public static void GoToFlyCam( DebugItem item )
	{
	   CameraManager.SetCurrentCamera( CameraManager.s_FlyCamera );
	}

	public static void GoToGridCam( DebugItem item )
	{
		CameraManager.SetCurrentCamera( CameraManager.s_GridCamera );
	}

	/// <summary>
	/// Binds each debug callback above to a menu path string. The objects are created when the
	/// class's static fields are initialised.
	/// </summary>
	public static DebugItemFunction s_ChargeAbilitiesFunction = new DebugItemFunction( "Gameplay/ChargeAbilities", ChargeAbilities );
	public static DebugItemFunction s_ChargeAPFunction = new DebugItemFunction( "Gameplay/ChargeAP", ChargeAP );
	public static DebugItemFunction s_NextLevelFunction = new DebugItemFunction( "Gameplay/GoToNextLevel", GoToNextLevel );
	public static DebugItemFunction s_PreviousLevelFunction = new DebugItemFunction( "Gameplay/GoToPreviousLevel", GoToPreviousLevel );
	public static DebugItemFunction s_EditorFunction = new DebugItemFunction( "Gameplay/GoToEditor", GoToEditor );
	public static DebugItemFunction s_PlayGameFunction = new DebugItemFunction( "Gameplay/GoToPlayGame", GoToPlayGame );
	public static DebugItemFunction s_CompleteFunction = new DebugItemFunction( "Gameplay/CompleteLevel", DebugFinishLevel );
	public static DebugItemFunction s_GiveExpFunction = new DebugItemFunction( "Gameplay/GiveExp", GiveExp );
	public static DebugItemFunction s_GiveEDFunction = new DebugItemFunction( "Gameplay/GiveED", GiveED );
	public static DebugItemFunction s_FlyCamFunction = new DebugItemFunction( "Gameplay/GoToFlyCam", GoToFlyCam );
	public static DebugItemFunction s_GridCamFunction = new DebugItemFunction( "Gameplay/GoToGridCam", GoToGridCam );

	/// <summary>
	/// Tunable values read by DrawRangeOutline and DrawQuadrants: line thickness, dash separation
	/// (its reciprocal advances the dash offset on each segment), the rate of the sine alpha pulse,
	/// and the dash scroll rate applied to Time.GetTime().
	/// </summary>
	public static DebugFloat s_RangeThickness = new DebugFloat( "Range/Thickness", 0.05f, 0.0f, 1.0f, 0.001f );
	public static DebugFloat s_RangeDashSeperation = new DebugFloat( "Range/DashSeperation", 0.2f, 0.0f, 2.0f, 0.01f );
	public static DebugFloat s_RangeGlowSpeed = new DebugFloat( "Range/GlowSpeed", 9.0f, 0.0f, 100.0f, 0.1f );
	public static DebugFloat s_RangeUvAnimSpeed = new DebugFloat( "Range/AnimSpeed", -2.5f, -100.0f, 100.0f, 0.1f );

	// ==================================================================
	// Member data
	// ==================================================================
	// Sub-classes
	protected Cursor m_PlayerCursor;
	/// <summary>
	/// Flashing square placed under m_CurrentCharacter; Draw shows it only while a current
	/// character is set.
	/// </summary>
	protected FlashingHighlightSquare m_CurrentCharacterHighlight;
	/// <summary>
	/// Targets for the current action (weapon, item or ability), regenerated whenever the action or
	/// the character changes. The Command stage accepts an attack only on a member of this list.
	/// </summary>
	protected List<TargetableObject> m_ValidTargets;
	/// <summary>
	/// Subset of targets that is actually drawn. In Command it is recomputed from the cursor square
	/// each time the cursor moves, while m_ValidTargets keeps the list built from the character's
	/// own square.
	/// </summary>
	protected List<TargetableObject> m_VisibleValidTargets;
	/// <summary>
	/// Reusable buffer filled by PopulationManager.GetAllCharactersOfAlliance; it is refilled
	/// before each use.
	/// </summary>
	protected List<GridCharacter> m_PlayerCharacters;
	protected List<GridCharacter> m_EnemyCharacters;
	/// <summary>
	/// AI controllers keyed by the int value of Alliance. Only Enemy and Ally entries are created,
	/// so the AI stages must index it with one of those two alliances.
	/// </summary>
	protected Dictionary<int, AllianceManager> m_Alliances;
	/// <summary>
	/// Whose turn it is: Player during the player stages, then Ally and then Enemy during the AI
	/// stages.
	/// </summary>
	protected Alliance m_CurrentAlliance;
	/// <summary>
	/// Wave index passed to PopulationManager.LoadLevelDef. It starts at 0 on each load, and
	/// SpawnNextWave raises it before loading the next wave.
	/// </summary>
	protected int m_CurrentSpawnWave;
	protected float m_LevelStartTime;
	/// <summary>
	/// Holds the reachable squares and route costs from the selected character's square within its
	/// AP. Setup must run on each selection before IsValidDestination, the route lookups or Draw
	/// use it.
	/// </summary>
	protected RoutePlanner m_RoutePlanner;

	/// <summary>
	/// Becomes true when the player confirms the highscore upload prompt; reset on each Initialise.
	/// </summary>
	protected bool m_UploadHighscore;

	/// <summary>
	/// Parallel lists built from the level's goal positions, holding one flashing square and one
	/// marker per position, in the same order.
	/// </summary>
	protected List<FlashingHighlightSquare> m_GoalSquares;
	protected List<ObjectiveMarker> m_GoalMarkers;
	/// <summary>
	/// Objectives from the level definition. UpdateObjectives polls them, and
	/// AllObjectivesCompleted ends the level once every one reports complete.
	/// </summary>
	protected List<Objective> m_Objectives;

	/// <summary>
	/// Boundary built at load time from GetMeshExtents, so it has to be created after the
	/// surroundings and cover exist.
	/// </summary>
	protected OuterWall m_OuterWall;

	// States
	protected enum Stage
	{
		/// <summary>
		/// Stages driven by Update. The mode sits in None before Initialise and after Deinitialise,
		/// and in Loading until the loader thread sets its flag. It then runs the intro, loops
		/// through the player turn and the ally and enemy AI turns, and finishes in the
		/// end-of-level stages. Pause, ShowObjectives and CharacterActivatedDialogue resume the
		/// stage stored in m_PreviousStage.
		/// </summary>
		None,

		Loading,
		// Starting level
		StartLevel,
		DialogueStart,
		Dialogue,
		ShowObjectives,
		ShowFirstEverTutorials,
		FirstEverTutorial1,
		FirstEverTutorial2,

		// Players turn
		StartPlayerTurn,
		Select,
		Preview,
		Command,
		CharacterActivatedDialogue,
		UseItem,
		PlaceItem,
		UseAbility,
		PlaceAbility,
		WaitingForCamera,
		WaitingForAction,
		ConfirmEndTurn,

		// Enemies turn
		StartAITurn,
		StartAIAction,
		WaitingForAIMove,
		EndTurn,

		// End of level
		EndLevelDialogueStart,
		EndLevelDialogue,
		ShowResults,
		AskUploadHighscore,
		ShowHighscores,
		CompleteFailed,
		/// <summary>
		/// Final stage once a mode switch has been requested. No Update case handles it, and SetGui
		/// shows only a Continue prompt.
		/// </summary>
		CompleteWaiting,
		Autosaving,

		// Common
		Pause,

		Credits,
	}

	/// <summary>
	/// Level music name from the level definition. It starts when the objectives close, or in
	/// Select whenever no music is playing.
	/// </summary>
	protected string m_MusicTrack;

	protected Stage m_CurrentStage;
	/// <summary>
	/// Time.GetTime() at the start of Autosaving; that stage waits until more than 2.0 has passed
	/// since then.
	/// </summary>
	protected float m_StageStartTime;

	/// <summary>
	/// Turn counter that starts at 0 and is incremented in EndTurn after the AI turns. It also sets
	/// the eurodollar penalty at the end of the level.
	/// </summary>
	protected int m_Turn;
	/// <summary>
	/// Stage to resume after Pause, ShowObjectives or CharacterActivatedDialogue. Whatever opens
	/// one of those stages sets this value first.
	/// </summary>
	protected Stage m_PreviousStage;

	/// <summary>
	/// Character being commanded or previewed. It is null whenever play is back in Select, and the
	/// Command, Place and Waiting stages dereference it without checking.
	/// </summary>
	protected GridCharacter m_CurrentCharacter;
	/// <summary>
	/// Opponent chosen for an attack. It is kept from Command through the camera zoom and the shot,
	/// until WaitingForAction clears it.
	/// </summary>
	protected TargetableObject m_TargetCharacter;
	/// <summary>
	/// Item and ability chosen from the choice menu. The Place stages and their range outlines in
	/// Draw read them, and they are cleared after a successful use.
	/// </summary>
	protected InventoryItem m_CurrentItem;
	protected SpecialAbility m_CurrentAbility;

	protected LevelDef m_LevelDef;
	/// <summary>
	/// Conversation triggers for the level. A character-activated or reach-point conversation is
	/// removed from this list after it starts, so it plays only once.
	/// </summary>
	protected List<ConversationTriggerDef> m_Conversations;

	// Other mesh data
	protected Cityscape m_Cityscape;
	/// <summary>
	/// Mesh of the surrounding building's cover object, kept so GetMeshExtents can size the outer
	/// wall from it.
	/// </summary>
	protected Mesh m_SurroundingBuilding;

	// ==================================================================
	// Content Functions
	// ==================================================================
	public GameModePlayGame()
	{
		m_ValidTargets = new List<TargetableObject>();
		m_VisibleValidTargets = new List<TargetableObject>();

		m_PlayerCharacters = new List<GridCharacter>();
		m_EnemyCharacters = new List<GridCharacter>();

		m_Alliances = new Dictionary<int, AllianceManager>();
		// Only Enemy and Ally get AI managers, because the player alliance is driven by input.
		m_Alliances.Add( (int)Alliance.Enemy, new AllianceManager( Alliance.Enemy) );
		m_Alliances.Add( (int)Alliance.Ally, new AllianceManager( Alliance.Ally) );
		m_RoutePlanner = new RoutePlanner();

		m_UploadHighscore = false;

		m_GoalSquares = new List<FlashingHighlightSquare>();
		m_GoalMarkers = new List<ObjectiveMarker>();
		m_Objectives = new List<Objective>();

		m_LevelDef = null;
		m_CurrentItem = null;
		m_CurrentAbility = null;
		m_CurrentStage = Stage.None;

		m_OuterWall = null;
	}

	/// <summary>
	/// Resets per-level state on the calling thread, then hands the heavy loading to a thread-pool
	/// worker. Update keeps the stage at Loading until the worker calls SetContentLoaded(true).
	/// Objects from a previous load, such as the cityscape and goal markers, are torn down first so
	/// a reload replaces them.
	/// </summary>
	public override void Initialise( ContentManager content)
	{
		TALDEVANLogger.Log( LogType.Info, "Initialising GameModePlayGame" );
		BaseInitialise( content );

		// Player cursor gui
		m_PlayerCursor = new Cursor( new Color( (byte) 240, (byte) 248, (byte) 255, (byte) 130 ) );
		m_CurrentCharacterHighlight = new FlashingHighlightSquare( new Color( (byte) 56, (byte) 34, (byte) 255, (byte) 130 ) );

		// Loading blocks almost all of Update until the loader finishes; IsLoading reports this
		// stage.
		m_CurrentStage = Stage.Loading;
		m_Turn = 0;

		m_CurrentCharacter = null;
		m_TargetCharacter = null;

		m_UploadHighscore = false;

		AudioManager.ClearMusic();
		// Music and the grid are cleared here, on the calling thread, before the loader is queued.
		Grid.Clear();

		if ( m_Cityscape != null )
		{
			m_Cityscape.Deinitialise();
			m_Cityscape = null;
		}

		// Each marker is deinitialised before the lists are emptied. The loader later replaces
		// these lists with new ones.
		foreach ( ObjectiveMarker marker in m_GoalMarkers )
		{
			marker.Deinitialise();
		}
		m_GoalSquares.Clear();
		m_GoalMarkers.Clear();
		m_Objectives.Clear();

		Floor.Visible = true;
		Skybox.Visible = true;

		Fade.StartFadeIn( 1.0f );

		// Kick off a thread to load the content
		SetContentLoaded(false);

		StartLoadingScreen();

		// The loaded flag was cleared above, before queueing. Clearing it after queueing could
		// overwrite a true already set by a loader that had finished.
		ThreadPool.QueueUserWorkItem( LoadContentThreaded );

		// Thread.Sleep(1) yields the calling thread for at least one millisecond after the work
		// item is queued.
		Thread.Sleep( 1 );
	}

	/// <summary>
	/// Runs on a thread-pool thread. It unloads the previous population, cover and vehicles, reads
	/// the level data file, and builds the surroundings, lighting, goals, characters, cover,
	/// vehicles, cursor and camera start, and outer wall. The loaded flag is set last, so Update
	/// never leaves Loading while the level is half built. The repeated Thread.Sleep(1) calls give
	/// up the processor between steps.
	/// </summary>
	public override void LoadContentThreaded( Object state )
	{
		BaseLoadContentThreaded(state);

		// SetProcessorAffinity restricts this thread to the processor index listed in the array.
		Thread.CurrentThread.SetProcessorAffinity( new int[] { 4 } );
		Thread.Sleep(1);

		// Artificial slow down to let the transition begin
		Thread.Sleep( 500 );

		// Focus checks stay stopped for the whole load; the Loading case in Update restarts them
		// once the flag is set.
		Camera.StopFocusChecks();
		PopulationManager.UnloadLevel();
		CoverManager.UnloadLevel();
		VehicleManager.UnloadLevel();
		Thread.Sleep( 1 );

		// Read data file
		int level = Profile.GetCurrentProfile().GetLevelDataIndex();
		// An index above NUM_LEVELS is reset to 1 and written back to the profile, so an index of
		// NUM_LEVELS + 1 loads level 1.
		if ( level > Profile.NUM_LEVELS )  // Can't go beyond 6 for now!
		{
			Profile.GetCurrentProfile().m_Level = 1;
			level = 1;
		}
		// For level 3 this gives "Level3Data.xml".
		string filename = string.Format( "Level{0}Data.xml", level );
		TALDEVANLogger.Log( LogType.Info, "Loading level " + filename );
		m_LevelDef = LevelDef.CreateFromFile( filename );

		Thread.Sleep(1);

		// Level surroundings
		switch ( m_LevelDef.m_LevelSurroundings )
		{
			case LevelSurroundings.Cityscape:
			{
				// The cityscape area is the grid extents scaled by 1.1 about the origin, so a
				// minimum X of -10 becomes -11 and a maximum X of 20 becomes 22.
				BoundingBox bounds = Grid.GetGridExtents();
				bounds.Min = bounds.Min * 1.1f;
				bounds.Max = bounds.Max * 1.1f;
				m_Cityscape = new Cityscape();
				m_Cityscape.Initialise( s_ContentManager, bounds, m_LevelDef.m_CityscapeSeed );
			}
			break;

			case LevelSurroundings.Building:
			{
				// The building is added as a single cover object at grid square (25, 25) whose
				// no-go rule marks every other square as no-go. Its mesh is kept for
				// GetMeshExtents.
				CoverType type = CoverTypes.GetType( m_LevelDef.m_LevelSurroundingsType );
				GridPosition gridPos = new GridPosition( 25, 25 );
				int draw_order = 0;
				NoGoType no_go = NoGoType.EverythingElseIsNoGo;
				CoverDef coverDef = new CoverDef( "Surrounding", type.TypeName, gridPos, draw_order, no_go, 2, Alliance.None );
				Cover cover = CoverManager.AddCover( coverDef );
				m_SurroundingBuilding = cover.GetMesh();
			}
			break;

			case LevelSurroundings.None:
			default:
			{
			}
			break;
		}

		Floor.SetGroundBlend( m_LevelDef.m_GroundBlendTexture );
		m_MusicTrack = m_LevelDef.m_Music;

		// m_Conversations refers to the level definition's own list, so the removals in Update and
		// the Clear in Deinitialise act on that same list.
		m_Conversations = m_LevelDef.mConversations;

		Lighting.SetLight1Direction( m_LevelDef.m_Light1Direction );
		Lighting.SetLight1Colour( m_LevelDef.m_Light1Colour );
		Lighting.SetLight2Direction( m_LevelDef.m_Light2Direction );
		Lighting.SetLight2Colour( m_LevelDef.m_Light2Colour );
		Lighting.SetAmbientColour( m_LevelDef.m_AmbientLight );

		// New lists are built on every load. Each goal position gets a translucent orange flashing
		// square and a marker placed on the same square.
		m_GoalSquares = new List<FlashingHighlightSquare>();
		m_GoalMarkers = new List<ObjectiveMarker>();
		foreach ( GridPosition pos in m_LevelDef.m_GoalMarkerPositions )
		{
			Color col = new Color( 0.9f, 0.5f, 0.1f, 0.35f );
			FlashingHighlightSquare square = new FlashingHighlightSquare( col );
			square.SetGridPosition( pos );
			m_GoalSquares.Add( square );

			ObjectiveMarker marker = new ObjectiveMarker( 0.0001f );
			marker.Initialise( s_ContentManager );
			marker.SetPosition( pos );
			m_GoalMarkers.Add( marker );
		}

		// Objectives are the level definition's own list, so Uncomplete and renaming in
		// UpdateObjectives change those objects.
		m_Objectives = m_LevelDef.m_Objectives;

		Thread.Sleep( 1 );

		// Populate the characters from the level def
		m_CurrentSpawnWave = 0;
		// Wave 0 is loaded here; later waves come from SpawnNextWave.
		PopulationManager.LoadLevelDef( m_LevelDef, m_CurrentSpawnWave );
		m_LevelStartTime = 0.0f;
		Trace.WriteLine( "PopManager load complete" );
		Thread.Sleep( 1 );

		// Cover must be loaded before GetMeshExtents runs below, because with no surroundings the
		// extents are the merged bounds of all cover.
		CoverManager.LoadLevelDef( m_LevelDef );
		Trace.WriteLine( "CoverManager load complete" );
		Thread.Sleep( 1 );

		VehicleManager.LoadLevelDef( m_LevelDef );
		Trace.WriteLine( "VehicleManager load complete" );
		Thread.Sleep( 1 );

		// Initialise the player cursor
		m_PlayerCursor.SetGridPosition( m_LevelDef.m_PlayerCursorStart );

		// Initialise the camera
		CameraManager.s_GridCamera.SetRotationDegrees( m_LevelDef.m_StartingCameraRotation );
		// The grid camera starts at the level's rotation, with a focus distance of 5.0 and no
		// scroll offset.
		CameraManager.s_GridCamera.SetFocusDistance( 5.0f );
		CameraManager.s_GridCamera.ClearScrollOffset();

		{
			// Now create the outer wall
			BoundingBox bounds = GetMeshExtents();
			bounds.Min.Y = 0.0f;
			bounds.Max.Y = 4.0f;
			m_OuterWall = new OuterWall();
			m_OuterWall.Init( s_ContentManager, bounds );
		}

		// Navigable squares are computed from the grid position of the character looked up by this
		// name, so that character has to exist in the loaded population when this line runs.
		Grid.SetNavigableSquares( PopulationManager.GetCharacter( "Paul" ).GetGridPosition() );

		// Clear level temporary file allocations
		GC.Collect();

		TALDEVANLogger.Log( LogType.Info, "GameModePlayGame load complete" );

		// Flag the thread has finished
		SetContentLoaded(true);
	}

	/// <summary>
	/// Stays true until the first Update after the loader finishes, because only Update moves the
	/// stage out of Loading.
	/// </summary>
	public override bool IsLoading()
	{
		return ( m_CurrentStage == Stage.Loading );
	}

	/// <summary>
	/// Closes every GUI component this mode drives, ends any conversation, sets the stage to None,
	/// and releases the cityscape, goal markers and building mesh. The debug level jumps call it
	/// right before Initialise.
	/// </summary>
	public override void Deinitialise()
	{
		base.Deinitialise();

		GuiManager.GetPlayerStatsComponent().ClearAllTargets();
		GuiManager.GetActionArrowComponent().ClearArrow();
		GuiManager.GetDialogueComponent().Close();
		GuiManager.GetPauseComponent().Hide();
		GuiManager.GetTurnDisplayComponent().Hide();
		GuiManager.GetAttackStatsComponent().ClearTarget();
		GuiManager.GetCombatInfoComponent().Clear();

		ConversationManager.EndConversation();

		m_CurrentStage = Stage.None;
		m_MusicTrack = "";
		m_Conversations.Clear();

		if ( m_Cityscape != null )
		{
			m_Cityscape.Deinitialise();
			m_Cityscape = null;
		}

		foreach ( ObjectiveMarker marker in m_GoalMarkers )
		{
			marker.Deinitialise();
		}
		m_GoalSquares.Clear();
		m_GoalMarkers.Clear();

		m_SurroundingBuilding = null;
	}

	// ==================================================================
	// Update Functions
	// ==================================================================
	public override void Update()
	{
		base.Update();

		// While loading, nothing below runs until the loader flag is set. In the frame the flag is
		// first seen, the Loading case moves the stage on.
		if ( m_CurrentStage == Stage.Loading && !IsContentLoaded() )
		{
			return;
		}

		if ( m_Cityscape != null )
		{
			m_Cityscape.Update();
		}

		// The highlighted square is sampled before the cursor updates, so the Command stage can
		// tell whether the cursor moved this frame.
		GridPosition oldPos = GetHighlightedPosition();

		// Player view
		if ( m_CurrentStage == Stage.Select ||
			m_CurrentStage == Stage.Command ||
			m_CurrentStage == Stage.Preview ||
			m_CurrentStage == Stage.PlaceItem ||
			m_CurrentStage == Stage.PlaceAbility )
		{
			// The cursor takes input only in the stages where the player aims it.
			m_PlayerCursor.Update();
		}

		m_CurrentCharacterHighlight.Update();

		bool haveCursorMoved = ( oldPos != GetHighlightedPosition() );

		foreach ( FlashingHighlightSquare highlight in m_GoalSquares )
		{
			highlight.Update();
		}

		foreach ( ObjectiveMarker marker in m_GoalMarkers )
		{
			marker.Update();
		}

		switch( m_CurrentStage )
		{
			case Stage.Loading:
			{
				// Switches to the grid camera, starts the ambient sound and a 3.0 fade-in, and
				// restarts the focus checks that the loader stopped.
				if ( IsContentLoaded() )
				{
					CameraManager.SetCurrentCamera( CameraManager.s_GridCamera );
					AudioManager.SetAmbient( "DistantWarfare" );
					Fade.StartFadeIn( 3.0f );
					m_CurrentStage = Stage.StartLevel;

					Camera.StartFocusChecks();
				}
			}
			break;

			case Stage.StartLevel:
			{
				GuiManager.GetTurnDisplayComponent().StartInfoAnimation( "Mission Start" );
				m_CurrentStage = Stage.DialogueStart;
			}
			break;

			case Stage.DialogueStart:
			{
				// Only the first StartLevel conversation in the list is started. The stage moves
				// to Dialogue even when the level has none.
				if ( ConversationManager.IsIdle() )
				{
					foreach ( ConversationTriggerDef convo in m_Conversations )
					{
						if ( convo.m_Trigger == ConversationTrigger.StartLevel )
						{
							ConversationManager.StartConversation( convo.m_ConversationName );
							break;
						}
					}

					m_CurrentStage = Stage.Dialogue;
				}
			}
			break;

			case Stage.Dialogue:
			{
				if (ConversationManager.IsIdle())
				{
					// When the intro conversation ends, the objectives are shown. m_PreviousStage
					// tells ShowObjectives where to go next: normally StartPlayerTurn, but the
					// tutorial stages on level data index 1 while the profile's completion count
					// is still 0.
					GuiManager.GetObjectivesResultsComponent().ShowObjectives( m_Objectives );
					m_CurrentStage = Stage.ShowObjectives;
					m_PreviousStage = Stage.StartPlayerTurn;

					// A bit of hackery - show an extra bit of tutorial blurb during the second dialogue of the first level, but only the first time the level is played!!
					if ( Profile.GetCurrentProfile().GetLevelDataIndex() == 1 &&
						Profile.GetCurrentProfile().m_NumTimesCompleted == 0)
					{
						m_PreviousStage = Stage.ShowFirstEverTutorials;
					}
					m_LevelStartTime = Time.GetTime();
				}
			}
			break;

			case Stage.ShowObjectives:
			{
				if ( GuiManager.GetObjectivesResultsComponent().IsClosed() )
				{
					// On close, the music starts if nothing is playing, and the focus override
					// used to point at objectives is released.
					m_CurrentStage = m_PreviousStage;
					if ( !AudioManager.IsMusicPlaying() )
					{
						AudioManager.SetMusic( m_MusicTrack );
					}
					AudioManager.SetMusicVolume( 1.0f );
					CameraManager.s_GridCamera.ClearOverrideFocusPos();
				}
				else
				{
					// While the panel is open, the camera is pointed at the current objective's
					// target square if it has one, and depth of field focuses at the
					// camera-to-square distance. An index below 0, or an objective without a
					// target, leaves the focus distance at 0.
					float focusDist = 0.0f;
					int objective = GuiManager.GetObjectivesResultsComponent().GetCurrentObjective();
					if ( objective >= 0 )
					{
						GridPosition? markerPos = m_Objectives[objective].GetTargetGridPosition();
						if ( markerPos.HasValue )
						{
							CameraManager.s_GridCamera.SetOverrideFocusPos( markerPos.Value, true );

							Vector3 facingOffset = ( Grid.GetWorldPosition( markerPos.Value ) - CameraManager.s_GridCamera.GetPosition() );
							focusDist = facingOffset.Length();

							if ( Profile.GetCurrentProfile().GetLevelDataIndex() == 1 )
							{
								CameraManager.s_GridCamera.SetOverrideFocusAngle( MathHelper.PiOver2 );
							}
						}
					}

					GraphicsManager.GetDoFComponent().SetDoFParameters( focusDist, 2.5f, 0.9f );
				}
			}
			break;

			case Stage.ShowFirstEverTutorials:
			{
				// The two tutorial boxes are chained by Confirm responses. The second one hands
				// control to StartPlayerTurn and resets the level start time.
				GuiManager.GetConfirmComponent().Show( "Basic Movement and Attacking:\nUse the cursor (the white flashing square) to select a character, then direct them to move or attack.", true, false );
				m_CurrentStage = Stage.FirstEverTutorial1;
			}
			break;

			case Stage.FirstEverTutorial1:
			{
				if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
				{
					AudioManager.PlaySoundEffect( "UI_Confirm" );
					GuiManager.GetConfirmComponent().Show( "Action Points (AP):\nEach character has a certain amount of Action Points per turn.  This is divided between movement and attacking.\nThe AP cost to move and fire is shown on the HUD.", true, false );
					m_CurrentStage = Stage.FirstEverTutorial2;
				}
			}
			break;

			case Stage.FirstEverTutorial2:
			{
				if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
				{
					AudioManager.PlaySoundEffect( "UI_Confirm" );
					m_CurrentStage = Stage.StartPlayerTurn;
					m_LevelStartTime = Time.GetTime();
				}
			}
			break;

			case Stage.StartPlayerTurn:
			{
				// Waits for any running turn-display animation. The cursor then jumps to the
				// profile's chosen player character, and each player character's StartTurn
				// receives the current turn number.
				if ( !GuiManager.GetTurnDisplayComponent().IsAnimating() )
				{
					m_CurrentAlliance = Alliance.Player;
					if ( Profile.GetCurrentProfile().m_PlayerCharacter == PlayerCharacter.Paul )
					{
						m_PlayerCursor.SetGridPosition( PopulationManager.GetCharacter( "Paul" ).GetGridPosition() );
					}
					else if ( Profile.GetCurrentProfile().m_PlayerCharacter == PlayerCharacter.Lina )
					{
						m_PlayerCursor.SetGridPosition( PopulationManager.GetCharacter( "Lina" ).GetGridPosition() );
					}
					CameraManager.s_GridCamera.ClearScrollOffset();

					PopulationManager.GetAllCharactersOfAlliance( Alliance.Player, m_PlayerCharacters );
					foreach ( GridCharacter character in m_PlayerCharacters )
					{
						character.StartTurn( m_Turn );
					}

					GuiManager.GetTurnDisplayComponent().StartTurnAnimation( m_Turn, Alliance.Player );

					m_CurrentStage = Stage.Select;
				}
			}
			break;

			case Stage.Select:
			{
				// Music is restarted here if it is not playing, and always set to full volume.
				if ( !AudioManager.IsMusicPlaying() )
				{
					AudioManager.SetMusic( m_MusicTrack );
				}
				AudioManager.SetMusicVolume( 1.0f );

				if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) )
				{
					CameraManager.s_GridCamera.ClearScrollOffset();

					// Select a character
					GridPosition pos = m_PlayerCursor.GetGridPosition();
					// Only idle characters of the player alliance can be selected, or of any
					// alliance with the control-all debug toggle on. Anything else plays the
					// cancel sound.
					GridCharacter character = PopulationManager.GetCharacter( pos );
					if ( character != null &&
						( character.GetAlliance() == Alliance.Player ||
						( bool ) s_DebugAllowControlAllCharacters ) )
					{
						if ( character.IsIdle() )
						{
							if ( ( bool ) s_DebugInfiniteAP )
							{
								character.m_ActionPoints = character.GetMaxActionPoints();
							}
							m_CurrentCharacter = character;
							m_CurrentCharacterHighlight.SetGridPosition( pos );
							m_CurrentStage = Stage.Command;
							// Selection sets up the route planner with the character's AP and
							// fills both target lists from its current square; the Command stage
							// depends on all three.
							m_RoutePlanner.Setup( pos, m_CurrentCharacter.m_ActionPoints );
							m_CurrentCharacter.GenerateValidTargetList( m_ValidTargets );
							m_VisibleValidTargets.Clear();
							m_VisibleValidTargets.AddRange( m_ValidTargets );
							AudioManager.PlaySoundEffect( "UI_Select" );
						}
						else
						{
							AudioManager.PlaySoundEffect( "UI_Cancel" );
						}
					}
					else
					{
						AudioManager.PlaySoundEffect( "UI_Cancel" );
					}
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.EndTurn ) )
				{
					// Ending the turn asks for confirmation while any living player character
					// still has AP above 0. Otherwise the AI turns begin at once, with the ally
					// alliance first.
					bool bAttWarning = false;
					PopulationManager.GetAllCharactersOfAlliance( Alliance.Player, m_PlayerCharacters );
					foreach ( GridCharacter character in m_PlayerCharacters )
					{
						if ( !character.IsDeadOrDying() && character.GetAP() > 0 )
						{
							bAttWarning = true;
							break;
						}
					}

					if ( bAttWarning )
					{
						GuiManager.GetConfirmComponent().Show( Text.GetNewString( "Some characters still have remaining AP.  Are you sure you want to end the turn?" ), true, true );
						m_CurrentStage = Stage.ConfirmEndTurn;
					}
					else
					{
						m_CurrentStage = Stage.StartAITurn;
						m_CurrentAlliance = Alliance.Ally;
					}
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.Preview ) )
				{
					// Preview
					GridPosition pos = m_PlayerCursor.GetGridPosition();
					// Preview accepts any idle character, of any alliance, and lasts only while
					// the preview action is held down.
					GridCharacter character = PopulationManager.GetCharacter( pos );
					if ( character != null && character.IsIdle() )
					{
						m_CurrentCharacter = character;
						m_CurrentCharacterHighlight.SetGridPosition( pos );
						m_CurrentStage = Stage.Preview;
						m_RoutePlanner.Setup( pos, m_CurrentCharacter.m_ActionPoints );
						m_CurrentCharacter.GenerateValidTargetList( m_ValidTargets );
						m_VisibleValidTargets.Clear();
						m_VisibleValidTargets.AddRange( m_ValidTargets );
					}
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.NextTarget ) )
				{
					// Next and previous move the cursor through the player alliance's characters.
					// They overwrite m_ValidTargets with that alliance before cycling.
					PopulationManager.GetAllCharactersOfAlliance( Alliance.Player, m_PlayerCharacters );
					m_ValidTargets.Clear();
					foreach ( GridCharacter character in m_PlayerCharacters )
					{
						m_ValidTargets.Add( character );
					}
					TryGotoNextTarget( m_ValidTargets );
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.PreviousTarget ) )
				{
					PopulationManager.GetAllCharactersOfAlliance( Alliance.Player, m_PlayerCharacters );
					m_ValidTargets.Clear();
					foreach ( GridCharacter character in m_PlayerCharacters )
					{
						m_ValidTargets.Add( character );
					}
					TryGotoPreviousTarget( m_ValidTargets );
				}

			}
			break;

			case Stage.Command:
			{
				// The highlighted target is read once per frame and used both for the move check
				// and for the select branches.
				TargetableObject target = GetHighlightedTarget();

				// When the cursor moves, the drawn targets follow it. From a reachable square they
				// are the targets the character would have there. On its own square, or over an
				// enemy, they revert to the full list. On any other square none are drawn.
				if ( haveCursorMoved )
				{
					// Select a position
					if ( m_RoutePlanner.IsValidDestination( GetHighlightedPosition() ) )
					{
						m_CurrentCharacter.GenerateValidTargetList( GetHighlightedPosition(), m_VisibleValidTargets );
					}
					else if ( GetHighlightedPosition() == m_CurrentCharacter.GetGridPosition() ||
						( target != null && target.GetAlliance() == Alliance.Enemy ) )
					{
						m_VisibleValidTargets.Clear();
						m_VisibleValidTargets.AddRange( m_ValidTargets );
					}
					else
					{
						// Not valid, clear targets
						m_VisibleValidTargets.Clear();
					}
				}

				if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) )
				{
					// Select on an empty square moves the character along the planner's shortcut
					// route, charging the route's shortest distance. Selecting an unreachable
					// empty square does nothing.
					if ( target == null )
					{
						if ( m_RoutePlanner.IsValidDestination( m_PlayerCursor.GetGridPosition() ) )
						{
							m_CurrentCharacter.RunTo( m_RoutePlanner.GetShortcutRoute( m_PlayerCursor.GetGridPosition() ), m_RoutePlanner.FindGridPositionInRoute( m_PlayerCursor.GetGridPosition() ).mShortestDistance );
							AudioManager.PlaySoundEffect( "UI_Confirm" );
							// Enemy AI is handed the moving character and its destination to check
							// whether the character is spotted.
							m_Alliances[(int)Alliance.Enemy].CheckCharacterSpotted( m_CurrentCharacter, m_PlayerCursor.GetGridPosition() );

							// Check for triggered dialogue!
							ConversationTriggerDef triggered = null;
							// Trigger scan. A character-activated conversation matches when its
							// named character is within ACTIVATE_DISTANCE of the destination; that
							// character is alerted and turned to face the destination, and a later
							// matching conversation replaces the earlier one. A reach-point match
							// stops the scan.
							foreach ( ConversationTriggerDef convo in m_Conversations )
							{
								if ( convo.m_Trigger == ConversationTrigger.CharacterActivated )
								{
									foreach ( GridCharacter movingCharacter in PopulationManager.GetAllCharacters() )
									{
										if ( convo.m_TriggerData.Equals( movingCharacter.m_Name.GetString() ) )
										{
											// Check if we're moving near the unit
											int dist = movingCharacter.GetGridPosition().GridDistanceInt( m_PlayerCursor.GetGridPosition() );
											if ( dist <= ACTIVATE_DISTANCE )
											{
												triggered = convo;
												movingCharacter.Alert();

												// Rotate towards the moving character
												movingCharacter.SetFacing( m_PlayerCursor.GetGridPosition() );

												break;
											}
										}
									}
								}
								else if ( convo.m_Trigger == ConversationTrigger.ReachPoint )
								{
									TALDEVANString pointString = Text.GetNewString();
									// ReachPoint trigger data lists one or more "i,j" points; a point
									// only matches whole, so "1,2" does not match inside "11,23".
									pointString.Format( m_PlayerCursor.GetGridPosition().m_I, ",", m_PlayerCursor.GetGridPosition().m_J );
									if ( System.Text.RegularExpressions.Regex.IsMatch( convo.m_TriggerData, "(?<![0-9])" + pointString.GetString() + "(?![0-9])" ) )
									{
										triggered = convo;
										break;
									}
								}
							}

							// Objectives are checked after the move starts. A completed mission
							// takes priority over a triggered conversation, which then stays in
							// the list for a later move.
							UpdateObjectives();

							if ( AllObjectivesCompleted() )
							{
								GuiManager.GetTurnDisplayComponent().StartInfoAnimation( "Mission Complete" );
								AudioManager.SetMusic( "Cyberfuture" );
								m_CurrentStage = Stage.EndLevelDialogueStart;
								m_CurrentCharacter = null;
							}
							else if ( triggered != null )
							{
								// The conversation is removed so it cannot fire again, and Select
								// resumes once it ends.
								m_PreviousStage = Stage.Select;
								ConversationManager.StartConversation( triggered.m_ConversationName );
								m_Conversations.Remove( triggered );
								m_CurrentStage = Stage.CharacterActivatedDialogue;
								m_CurrentCharacter = null;
							}
							else
							{
								m_CurrentStage = Stage.Select;
								m_CurrentCharacter = null;
							}
						}
					}
					else if ( target != m_CurrentCharacter && target.GetAlliance() == Alliance.Player )
					{
						// Selecting another player character hands control to it without leaving
						// Command, rebuilding the planner and both target lists from its square. A
						// player target that is not a character plays the cancel sound.
						GridCharacter character = target as GridCharacter;
						if ( character != null )
						{
							m_CurrentCharacter = character;
							m_CurrentCharacterHighlight.SetGridPosition( m_CurrentCharacter.GetGridPosition() );
							m_RoutePlanner.Setup( m_CurrentCharacter.GetGridPosition(), m_CurrentCharacter.m_ActionPoints );
							m_CurrentCharacter.GenerateValidTargetList( m_ValidTargets );
							m_VisibleValidTargets.Clear();
							m_VisibleValidTargets.AddRange( m_ValidTargets );
							AudioManager.PlaySoundEffect( "UI_Select" );
						}
						else
						{
							AudioManager.PlaySoundEffect( "UI_Cancel" );
						}
					}
					else if ( target != m_CurrentCharacter && m_ValidTargets.Contains( target ) && ( target.GetAlliance() != m_CurrentCharacter.GetAlliance() || ( bool ) s_DebugAllowControlAllCharacters ) )
					{
						// Activate the combat camera
						m_TargetCharacter = target;

						// An attack needs a target that is in the list built from the character's
						// square and belongs to a different alliance, unless the control-all
						// toggle is on. The shot waits in WaitingForCamera until the combat camera
						// zoom finishes.
						GuiManager.GetCombatInfoComponent().Clear();
						GuiManager.GetCombatInfoComponent().Show( m_CurrentCharacter, m_TargetCharacter );
						CameraManager.s_CombatCamera.SetTargets( m_CurrentCharacter, m_TargetCharacter );
						CameraManager.s_CombatCamera.StartZoom();
						m_CurrentStage = Stage.WaitingForCamera;

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}
				else if ( Profile.GetCurrentProfile().m_Inventory.GetItems().Count > 0 && InputManager.WasActionJustPressed( InputManager.eAction.UseItem ) )
				{
					// The item menu opens only when the profile inventory holds at least one item.
					GuiManager.GetChoiceComponent().EnumerateFromItems();
					m_CurrentStage = Stage.UseItem;

					AudioManager.PlaySoundEffect( "UI_Confirm" );
				}
				else if ( m_CurrentCharacter.IsAbilityCharged() && InputManager.WasActionJustPressed( InputManager.eAction.UseAbility ) )
				{
					// The ability menu needs a charged ability and at least one ability; a charged
					// character with no abilities ignores the press.
					if ( m_CurrentCharacter.GetAbilities().Count > 0 )
					{
						GuiManager.GetChoiceComponent().EnumerateFromAbilities( m_CurrentCharacter );
						m_CurrentStage = Stage.UseAbility;

						AudioManager.PlaySoundEffect( "UI_Confirm" );
					}
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					m_CurrentCharacter = null;
					m_CurrentStage = Stage.Select;
					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.NextTarget ) )
				{
					TryGotoNextTarget( m_ValidTargets );
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.PreviousTarget ) )
				{
					TryGotoPreviousTarget( m_ValidTargets );
				}
			}
			break;

			case Stage.CharacterActivatedDialogue:
			{
				// Once the triggered conversation ends, the saved stage resumes and
				// m_PreviousStage is reset to StartLevel.
				if ( ConversationManager.IsIdle() )
				{
					m_CurrentStage = m_PreviousStage;
					m_PreviousStage = Stage.StartLevel;
				}
			}
			break;

			case Stage.UseItem:
			{
				// A chosen item replaces the weapon targets with the item's targets, computed from
				// the character's square, and play moves on to placing the item.
				InventoryItem currentItem = GuiManager.GetChoiceComponent().GetCurrentItemChoice();
				if ( currentItem != null )
				{
					m_CurrentItem = currentItem;
					GuiManager.GetChoiceComponent().Close();
					m_CurrentStage = Stage.PlaceItem;
					m_CurrentItem.GenerateValidTargets( m_CurrentCharacter.GetGridPosition(), m_CurrentCharacter, m_ValidTargets );
					m_VisibleValidTargets.Clear();
					m_VisibleValidTargets.AddRange( m_ValidTargets );
				}

				// Unlike the ability stage, this is not an else branch. A choice and a cancel in
				// the same frame both apply, and the stage ends up at Command with the attack
				// targets back in place of the item's.
				if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					GuiManager.GetChoiceComponent().Close();
					m_CurrentStage = Stage.Command;
					m_CurrentCharacter.GenerateValidTargetList( m_ValidTargets );
					m_VisibleValidTargets.Clear();
					m_VisibleValidTargets.AddRange( m_ValidTargets );
				}
			}
			break;

			case Stage.PlaceItem:
			{
				TargetableObject target = GetHighlightedTarget();

				if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked() )
				{
					// Use decides whether the item can be applied at the highlighted square. Only
					// on success is it removed from the profile inventory and play returned to
					// Select; otherwise the stage stays in PlaceItem. Mouse clicks count as select
					// here.
					if ( m_CurrentItem.Use( m_CurrentCharacter, GetHighlightedPosition() ) )
					{
						Profile.GetCurrentProfile().m_Inventory.RemoveItem( m_CurrentItem );
						m_CurrentCharacter.UseItem( m_CurrentItem );
						m_CurrentCharacter = null;
						m_CurrentItem = null;
						m_CurrentStage = Stage.Select;
					}
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					// Not placed the item, return to the item selection menu
					GuiManager.GetChoiceComponent().EnumerateFromItems();
					m_CurrentStage = Stage.UseItem;
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.NextTarget ) )
				{
					TryGotoNextTarget( m_ValidTargets );
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.PreviousTarget ) )
				{
					TryGotoPreviousTarget( m_ValidTargets );
				}
			}
			break;

			case Stage.UseAbility:
			{
				// A chosen ability's targets, computed from the character's square, replace the
				// weapon targets before placement.
				SpecialAbility currentAbility = GuiManager.GetChoiceComponent().GetCurrentAbilityChoice();
				if ( currentAbility != null )
				{
					m_CurrentAbility = currentAbility;
					GuiManager.GetChoiceComponent().Close();
					m_CurrentStage = Stage.PlaceAbility;
					m_CurrentAbility.GenerateValidTargets( m_CurrentCharacter.GetGridPosition(), m_CurrentCharacter, m_ValidTargets );
					m_VisibleValidTargets.Clear();
					m_VisibleValidTargets.AddRange( m_ValidTargets );
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					// The attack targets come back in place of the ability's.
					GuiManager.GetChoiceComponent().Close();
					m_CurrentStage = Stage.Command;
					m_CurrentCharacter.GenerateValidTargetList( m_ValidTargets );
					m_VisibleValidTargets.Clear();
					m_VisibleValidTargets.AddRange( m_ValidTargets );
				}
			}
			break;

			case Stage.PlaceAbility:
			{
				TargetableObject target = GetHighlightedTarget();

				if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) || GuiManager.GetMouseComponent().WasLeftButtonJustClicked() )
				{
					// Ability use works like item use. On success the character records the use
					// and play returns to Select; a failed Use keeps placement open. Nothing
					// leaves the inventory.
					if ( m_CurrentAbility.Use( m_CurrentCharacter, GetHighlightedPosition() ) )
					{
						m_CurrentCharacter.UseAbility( m_CurrentAbility );
						m_CurrentCharacter = null;
						m_CurrentAbility = null;
						m_CurrentStage = Stage.Select;
					}
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					// Cancel reopens the ability menu for the same character.
					GuiManager.GetChoiceComponent().EnumerateFromAbilities( m_CurrentCharacter );
					m_CurrentStage = Stage.UseAbility;
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.NextTarget ) )
				{
					TryGotoNextTarget( m_ValidTargets );
				}
				else if ( InputManager.WasActionJustPressed( InputManager.eAction.PreviousTarget ) )
				{
					TryGotoPreviousTarget( m_ValidTargets );
				}
			}
			break;

			case Stage.Preview:
			{
				// Releasing the preview action drops the previewed character and returns to
				// Select.
				if ( !InputManager.IsActionDown( InputManager.eAction.Preview ) )
				{
					m_CurrentCharacter = null;
					m_CurrentStage = Stage.Select;
				}
			}
			break;

			case Stage.WaitingForCamera:
			{
				// The shot is fired only once the combat camera has finished zooming in.
				if ( CameraManager.s_CombatCamera.HasFinishedZoom() )
				{
					m_CurrentCharacter.Shoot( m_TargetCharacter );
					m_CurrentStage = Stage.WaitingForAction;
				}
			}
			break;

			case Stage.WaitingForAction:
			{
				// Waits until the shooter is idle again or dead. It then hands the view back to
				// the grid camera, starting from the combat camera's current position and
				// orientation.
				if ( m_CurrentCharacter.IsIdle() || m_CurrentCharacter.IsDead() )
				{
					m_PlayerCursor.SetGridPosition( m_CurrentCharacter.GetGridPosition() );
					m_CurrentCharacter = null;
					m_TargetCharacter = null;
					m_CurrentStage = Stage.Select;

					CameraManager.s_GridCamera.ClearScrollOffset();
					CameraManager.s_GridCamera.SetPosition( CameraManager.GetCurrentCamera().GetPosition() );
					CameraManager.s_GridCamera.SetOrientation( CameraManager.GetCurrentCamera().GetOrientation() );
					CameraManager.SetCurrentCamera( CameraManager.s_GridCamera );

					GuiManager.GetCombatInfoComponent().Hide();

					// Check for completed objectives
					UpdateObjectives();

					// Completion is checked before the wipe check below, so a player wipe in the
					// same frame replaces the mission-complete stage.
					if ( AllObjectivesCompleted() )
					{
						GuiManager.GetTurnDisplayComponent().StartInfoAnimation( "Mission Complete" );
						AudioManager.SetMusic( "Cyberfuture" );
						m_CurrentStage = Stage.EndLevelDialogueStart;
					}

					CheckIfPlayersAreAllDead();
				}
			}
			break;

			case Stage.ConfirmEndTurn:
			{
				// The confirm box is polled every frame; with no response yet, the stage stays
				// unchanged.
				if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
				{
					m_CurrentStage = Stage.StartAITurn;
					m_CurrentAlliance = Alliance.Ally;
					AudioManager.PlaySoundEffect( "UI_Confirm" );
				}
				else if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Cancel )
				{
					m_CurrentStage = Stage.Select;
					AudioManager.PlaySoundEffect( "UI_Cancel" );
				}

			}
			break;

			case Stage.StartAITurn:
			{
				// The turn banner is shown only when the alliance has characters, and survival
				// mode adds the wave number to it. The alliance's StartTurn runs either way.
				if ( PopulationManager.GetNumCharactersOfAlliance( m_CurrentAlliance ) > 0 )
				{
					if ( IsSurvivalMode() )
					{
						GuiManager.GetTurnDisplayComponent().StartTurnAnimation( m_Turn, m_CurrentAlliance, m_CurrentSpawnWave );
					}
					else
					{
						GuiManager.GetTurnDisplayComponent().StartTurnAnimation( m_Turn, m_CurrentAlliance );
					}
				}

				// m_CurrentAlliance is Ally or Enemy here, the only keys in m_Alliances.
				AllianceManager alliance = m_Alliances[(int)m_CurrentAlliance];
				alliance.StartTurn();

				m_CurrentStage = Stage.StartAIAction;
			}
			break;

			case Stage.StartAIAction:
			{
				AllianceManager alliance = m_Alliances[(int)m_CurrentAlliance];
				// DoNextMove returning false means the alliance has no move left. Ally then hands
				// over to Enemy through StartAITurn, and Enemy ends the turn.
				if ( alliance.DoNextMove() )
				{
					m_CurrentStage = Stage.WaitingForAIMove;
				}
				else
				{
					if ( m_CurrentAlliance == Alliance.Ally )
					{
						// Finished friendly AI - move onto enemy characters
						m_CurrentAlliance = Alliance.Enemy;
						m_CurrentStage = Stage.StartAITurn;
					}
					else
					{
						m_CurrentStage = Stage.EndTurn;
					}
				}
			}
			break;

			case Stage.WaitingForAIMove:
			{
				// The alliance updates its move every frame. When the move finishes, the next move
				// is requested and a player wipe is checked, which can end the level in the middle
				// of the AI turn.
				AllianceManager alliance = m_Alliances[(int)m_CurrentAlliance];
				alliance.Update();
				if ( alliance.HasMoveFinished() )
				{
					m_CurrentStage = Stage.StartAIAction;

					CheckIfPlayersAreAllDead();
				}
			}
			break;

			case Stage.EndTurn:
			{
				// Ally and Enemy characters start their turns with the number of the turn that
				// just finished, before m_Turn is incremented. StartPlayerTurn then starts the
				// player characters with the new number.
				List<GridCharacter> characters = PopulationManager.GetAllCharacters();
				foreach ( GridCharacter character in characters )
				{
					if ( character.GetAlliance() == Alliance.Ally || character.GetAlliance() == Alliance.Enemy )
					{
						character.StartTurn( m_Turn );
					}
				}
				m_CurrentStage = Stage.StartPlayerTurn;
				m_Turn++;
			}
			break;

			case Stage.EndLevelDialogueStart:
			{
				// Starts the first EndLevel conversation if the level has one. Either way,
				// EndLevelDialogue waits for the conversation manager to go idle.
				foreach ( ConversationTriggerDef convo in m_Conversations )
				{
					if ( convo.m_Trigger == ConversationTrigger.EndLevel )
					{
						ConversationManager.StartConversation( convo.m_ConversationName );
						break;
					}
				}
				m_CurrentStage = Stage.EndLevelDialogue;
			}
			break;

			case Stage.EndLevelDialogue:
			{
				if ( ConversationManager.IsIdle() )
				{
					// Survival mode asks whether to share the highscore, naming the profile's
					// gamertag. Story mode goes straight to scoring.
					if ( IsSurvivalMode() )
					{
						TALDEVANString confirmVal = Text.GetNewString();
						confirmVal.Set( "Do you want to share your highscore online?  It will appear with the name '" + Profile.GetCurrentProfile().m_Gamertag + "'." );
						GuiManager.GetConfirmComponent().Show( confirmVal, true, true );
						m_CurrentStage = Stage.AskUploadHighscore;
					}
					else
					{
						FormatEndLevelScores();
						m_CurrentStage = Stage.ShowResults;
					}
				}
			}
			break;

			case Stage.AskUploadHighscore:
			{
				if ( !GuiManager.GetConfirmComponent().IsActive() )
				{
					// Any response other than Confirm leaves the upload flag false. The scores are
					// then formatted and shown.
					if ( GuiManager.GetConfirmComponent().GetResponse() == ConfirmComponent.Response.Confirm )
					{
						m_UploadHighscore = true;
					}
					FormatEndLevelScores();
					m_CurrentStage = Stage.ShowResults;
				}
			}
			break;

			case Stage.ShowResults:
			{
				if ( GuiManager.GetObjectivesResultsComponent().IsClosed() )
				{
					if ( IsSurvivalMode() )
					{
						GuiManager.GetHighscoresComponent().Show();
						m_CurrentStage = Stage.ShowHighscores;
					}
					else
					{
						// Go to H.Q
						Profile.GetCurrentProfile().IncrementLevel();
						// Story mode advances the profile level. Going past NUM_LEVELS raises the
						// completion count and shows the credits; otherwise control passes to the
						// headquarters mode.
						if ( Profile.GetCurrentProfile().GetLevelDataIndex() > Profile.NUM_LEVELS )
						{
							Profile.GetCurrentProfile().m_NumTimesCompleted++;
							StartCredits();
							m_CurrentStage = Stage.Credits;
						}
						else
						{
							GameModeManager.SetCurrentMode( GameModeManager.s_HeadQuartersMode );
							m_CurrentStage = Stage.CompleteWaiting;
						}
					}
				}
			}
			break;

			case Stage.ShowHighscores:
			{
				if ( !GuiManager.GetHighscoresComponent().IsActive() )
				{
					// The autosave runs only with a valid storage device; without one, play
					// returns straight to the frontend.
					if ( IsSurvivalMode() && Profile.IsCurrentStorageDeviceValid() )
					{
						GuiManager.GetConfirmComponent().Show( Text.GetNewString( "Autosaving, please wait..." ), false, false );
						m_CurrentStage = Stage.Autosaving;
						m_StageStartTime = Time.GetTime();
					}
					else
					{
						GameModeManager.SetCurrentMode( GameModeManager.s_FrontendMode );
						m_CurrentStage = Stage.CompleteWaiting;
					}
				}
			}
			break;

			case Stage.CompleteFailed:
			{
				if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) )
				{
					GameModeManager.SetCurrentMode( GameModeManager.s_FrontendMode );
					m_CurrentStage = Stage.CompleteWaiting;
				}
			}
			break;

			case Stage.Autosaving:
			{
				// The save happens once more than 2.0 has passed since the message appeared. The
				// save point is set to HQ before Profile.Save writes the profile.
				if ( Time.GetTime() > ( m_StageStartTime + 2.0f ) )
				{
					Profile.GetCurrentProfile().m_SavePoint = SavePoint.HQ;
					Profile.Save();
					GuiManager.GetConfirmComponent().Hide();
					GameModeManager.SetCurrentMode( GameModeManager.s_FrontendMode );
					m_CurrentStage = Stage.CompleteWaiting;
				}
			}
			break;

			case Stage.Pause:
			{
				// While the pause menu highlights Objectives, selecting it swaps the pause menu
				// for the objectives panel. Time stays paused in this branch.
				if ( GuiManager.GetPauseComponent().GetMenu() != null &&
					GuiManager.GetPauseComponent().GetMenu().GetCurrentMenuOption().Equals( "Objectives" ) )
				{
					// Confirm a change, back to pause
					if ( InputManager.WasActionJustPressed( InputManager.eAction.Select ) || GuiManager.GetPauseComponent().GetMenu().WasItemSelected() )
					{
						GuiManager.GetPauseComponent().Hide();
						GuiManager.GetObjectivesResultsComponent().ShowObjectives( m_Objectives );
						AudioManager.PlaySoundEffect( "UI_Confirm" );
						// m_PreviousStage keeps the stage from before the pause, which the
						// objectives return to.
						m_CurrentStage = Stage.ShowObjectives;
					}
				}
				else if ( GuiManager.GetPauseComponent().IsClosed() )
				{
					// Closing the pause menu unpauses time, restores the saved stage and raises
					// the music from 0.3 back to full volume.
					Time.SetPaused( false );
					GuiManager.GetPauseComponent().Hide();
					m_CurrentStage = m_PreviousStage;
					AudioManager.SetMusicVolume( 1.0f );
				}
			}
			break;

			case Stage.Credits:
			{
				// Credits end when they finish or when Cancel is pressed, and control then passes
				// to headquarters.
				bool bFinished = HaveCreditsFinished();
				if ( InputManager.WasActionJustPressed( InputManager.eAction.Cancel ) )
				{
					AudioManager.PlaySoundEffect( "UI_Cancel" );
					bFinished = true;
				}

				if ( bFinished )
				{
					GameModeManager.SetCurrentMode( GameModeManager.s_HeadQuartersMode );
					m_CurrentStage = Stage.CompleteWaiting;
				}
			}
			break;
		}

		// Pause can open from any stage except loading, the dialogue stages, objectives, end-turn
		// confirmation and results. It stores the current stage in m_PreviousStage, pauses time
		// and lowers the music to 0.3.
		if ( m_CurrentStage != Stage.Pause &&
			m_CurrentStage != Stage.Loading &&
			m_CurrentStage != Stage.ShowObjectives &&
			m_CurrentStage != Stage.DialogueStart &&
			m_CurrentStage != Stage.Dialogue &&
			m_CurrentStage != Stage.CharacterActivatedDialogue &&
			m_CurrentStage != Stage.ConfirmEndTurn &&
			m_CurrentStage != Stage.EndLevelDialogueStart &&
			m_CurrentStage != Stage.EndLevelDialogue &&
			m_CurrentStage != Stage.ShowResults &&
			InputManager.WasActionJustPressed( InputManager.eAction.Pause ) )
		{
			Time.SetPaused( true );
			GuiManager.GetPauseComponent().Show();
			m_PreviousStage = m_CurrentStage;
			m_CurrentStage = Stage.Pause;

			AudioManager.PlaySoundEffect( "UI_Confirm" );
			AudioManager.SetMusicVolume( 0.3f );
		}

		switch ( m_CurrentStage )
		{
			// The purchase hint is enabled only on the results screen and while paused.
			case Stage.ShowResults:
			case Stage.Pause:
			{
				GuiManager.GetPurchaseHintComponent().SetEnabled( true );
			}
			break;

			default:
			{
				GuiManager.GetPurchaseHintComponent().SetEnabled( false );
			}
			break;
		}

		// SetGui runs after the pause check, so the prompts match the stage this frame ends in.
		SetGui();

		// Update the DoF
		if ( Time.IsPaused() )
		{
			// While time is paused, depth of field is turned off, except in ShowObjectives, where
			// the focus set by that stage's case is left in place.
			if ( m_CurrentStage != Stage.ShowObjectives )
			{
				GraphicsManager.GetDoFComponent().SetDoFParameters( 0.0f, 0.0f, 1.0f );
			}
		}
		else
		{
			// Unpaused, the focus distance is the distance from the camera to the cursor, with a
			// range of 15 and a weight of 0.65. Credits and failure use a range of 1 and a weight
			// of 0.95.
			float dist = ( CameraManager.GetCurrentCamera().GetPosition() - m_PlayerCursor.GetWorldPosition() ).Length();
			float range = 15.0f;
			float weight = 0.65f;
			if ( m_CurrentStage == Stage.Credits || m_CurrentStage == Stage.CompleteFailed )
			{
				range = 1.0f;
				weight = 0.95f;
			}
			GraphicsManager.GetDoFComponent().SetDoFParameters( dist, range, weight );
		}
	}

	/// <summary>
	/// Moves the cursor to the entry after the one under it, wrapping round: with three entries and
	/// the cursor on index 2, (2 + 1) % 3 gives 0. If the cursor is on no entry it goes to the
	/// first, and an empty list plays the cancel sound. When several entries share the cursor's
	/// square, the last one found counts as current.
	/// </summary>
	public virtual void TryGotoNextTarget( List<TargetableObject> list )
	{
		// Current target
		int targetIndex = -1;
		for ( int i = 0; i < list.Count; ++i )
		{
			if ( list[i].GetGridPosition() == m_PlayerCursor.GetGridPosition() )
			{
				targetIndex = i;
			}
		}

		if ( targetIndex != -1 )
		{
			targetIndex = ( targetIndex + 1 ) % list.Count;
			m_PlayerCursor.SetGridPosition( list[targetIndex].GetGridPosition() );
			CameraManager.s_GridCamera.ClearScrollOffset();
			AudioManager.PlaySoundEffect( "UI_Select" );
		}
		else if ( list.Count > 0 )
		{
			m_PlayerCursor.SetGridPosition( list[0].GetGridPosition() );
			CameraManager.s_GridCamera.ClearScrollOffset();
			AudioManager.PlaySoundEffect( "UI_Select" );
		}
		else
		{
			AudioManager.PlaySoundEffect( "UI_Cancel" );
		}
	}

	/// <summary>
	/// Works like TryGotoNextTarget in reverse: index 0 wraps to Count - 1, and with no match the
	/// cursor goes to the last entry.
	/// </summary>
	public virtual void TryGotoPreviousTarget( List<TargetableObject> list )
	{
		// Current target
		int targetIndex = -1;
		for ( int i = 0; i < list.Count; ++i )
		{
			if ( list[i].GetGridPosition() == m_PlayerCursor.GetGridPosition() )
			{
				targetIndex = i;
			}
		}

		if ( targetIndex != -1 )
		{
			--targetIndex;
			if ( targetIndex < 0 )
			{
				targetIndex = list.Count - 1;
			}

			m_PlayerCursor.SetGridPosition( list[targetIndex].GetGridPosition() );
			CameraManager.s_GridCamera.ClearScrollOffset();
			AudioManager.PlaySoundEffect( "UI_Select" );
		}
		else if ( list.Count > 0 )
		{
			m_PlayerCursor.SetGridPosition( list[list.Count - 1].GetGridPosition() );
			CameraManager.s_GridCamera.ClearScrollOffset();
			AudioManager.PlaySoundEffect( "UI_Select" );
		}
		else
		{
			AudioManager.PlaySoundEffect( "UI_Cancel" );
		}
	}

	/// <summary>
	/// End-of-level reward: 1500 eurodollars minus 50 per turn.
	/// </summary>
	private const int START_EURODOLLAR_BONUS = 1500;
	private const int EURODOLLAR_PENALTY_PER_TURN = 50;

	/// <summary>
	/// Shows turns, eurodollars, enemies defeated and experience, then adds the money and
	/// experience to the profile. With m_Turn at 12, 1500 - 12 * 50 gives 900; Math.Max floors the
	/// result at 0, so from turn 30 on the reward is 0.
	/// </summary>
	public virtual void FormatEndLevelScores()
	{
		int eurodollars = START_EURODOLLAR_BONUS - ( m_Turn * EURODOLLAR_PENALTY_PER_TURN );
		eurodollars = Math.Max( eurodollars, 0 );
		GuiManager.GetObjectivesResultsComponent().ShowResults( m_Turn, eurodollars, m_EnemiesDefeatedThisLevel, m_ExpEarntThisLevel );

		Profile.GetCurrentProfile().m_EuroDollars += eurodollars;
		Profile.GetCurrentProfile().m_Exp += m_ExpEarntThisLevel;
	}

	/// <summary>
	/// Raises the wave index and loads that wave from the same level definition. It always returns
	/// true.
	/// </summary>
	public virtual bool SpawnNextWave()
	{
		m_CurrentSpawnWave++;
		PopulationManager.LoadLevelDef( m_LevelDef, m_CurrentSpawnWave );
		return true;
	}

	/// <summary>
	/// Polls each objective, and an Update that returns true runs the objective's completion
	/// action. SpawnNextWave loads a wave and refills every player character's AP so they can act
	/// at once. SpawnNextWaveSurvival loads a wave, reopens the first objective under a
	/// wave-numbered name, and shows the objectives panel before StartPlayerTurn. After the first
	/// spawn m_CurrentSpawnWave is 1, so the name reads Wave 2.
	/// </summary>
	public virtual void UpdateObjectives()
	{
		foreach ( Objective objective in m_Objectives )
		{
			if ( objective.Update() )
			{
				string cmd = objective.m_CompletionAction;
				if ( cmd == "SpawnNextWave" )
				{
					SpawnNextWave();

					// Immediately give back players AP
					foreach ( GridCharacter character in PopulationManager.GetAllCharacters() )
					{
						if ( character.GetAlliance() == Alliance.Player )
						{
							character.m_ActionPoints = character.GetMaxActionPoints();
						}
					}
				}
				else if ( cmd == "SpawnNextWaveSurvival" )
				{
					SpawnNextWave();

					// Uncomplete objective & rename
					m_Objectives[0].Uncomplete();
					m_Objectives[0].m_Name = string.Format( "Wave {0}: Neutralise all enemies", m_CurrentSpawnWave + 1 );
					GuiManager.GetObjectivesResultsComponent().ShowObjectives( m_Objectives );
					m_CurrentStage = GameModePlayGame.Stage.ShowObjectives;
					m_PreviousStage = GameModePlayGame.Stage.StartPlayerTurn;
				}
			}
		}
	}

	/// <summary>
	/// Ends the level when no player character is alive. Survival mode goes to the end-level
	/// dialogue and story mode to the failed stage. An empty player list counts as all dead.
	/// </summary>
	public virtual void CheckIfPlayersAreAllDead()
	{
		PopulationManager.GetAllCharactersOfAlliance( Alliance.Player, m_PlayerCharacters );
		bool bAllDead = true;
		foreach ( GridCharacter character in m_PlayerCharacters )
		{
			if ( !character.IsDeadOrDying() )
			{
				bAllDead = false;
				break;
			}
		}

		if ( bAllDead )
		{
			if ( IsSurvivalMode() )
			{
				AudioManager.SetMusic( "Cyberfuture" );
				GuiManager.GetTurnDisplayComponent().StartInfoAnimation( "End Mission" );
				m_CurrentStage = GameModePlayGame.Stage.EndLevelDialogueStart;
			}
			else
			{
				AudioManager.SetMusic( "StarWalk" );
				GuiManager.GetTurnDisplayComponent().StartInfoAnimation( "Mission Failed" );
				m_CurrentStage = GameModePlayGame.Stage.CompleteFailed;
			}
		}
	}

	/// <summary>
	/// True when every objective is complete, including when the list is empty.
	/// </summary>
	public virtual bool AllObjectivesCompleted()
	{
		foreach ( Objective objective in m_Objectives )
		{
			if ( !objective.IsCompleted() )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the controller prompts, stats panels, attack panel and action arrow for the current
	/// stage every frame. Most stages clear them first, and the default case clears everything.
	/// </summary>
	public void SetGui()
	{
		PromptComponent prompts = GuiManager.GetPromptComponent();
		PlayerStatsComponent stats = GuiManager.GetPlayerStatsComponent();
		AttackStatsComponent attack = GuiManager.GetAttackStatsComponent();
		ActionArrowComponent arrow = GuiManager.GetActionArrowComponent();

		DialogueComponent dialogue = GuiManager.GetDialogueComponent();
		ChoiceComponent choice = GuiManager.GetChoiceComponent();

		// Arrow colours: blue-tinted for moves, red-tinted for attacks.
		Color ALLY_ARROW_COLOUR = new Color( 40, 40, 100, 250 );
		Color ENEMY_ARROW_COLOUR = new Color( 100, 40, 40, 250 );

		switch ( m_CurrentStage )
		{
			case Stage.Dialogue:
			{
				if ( dialogue.IsWaitingForInput() )
				{
					prompts.SetPrompt( "A", "Continue" );
				}
			}
			break;

			case Stage.ShowObjectives:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				if ( GuiManager.GetObjectivesResultsComponent().IsIdle() )
				{
					prompts.SetPrompt( "A", "Continue" );
				}
			}
			break;

			case Stage.Select:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();

				// In Select, a highlightable player target fills the player stats panel and gets a
				// Select prompt if it is a character. Any other highlightable target fills the
				// enemy panel, and any character gets a Preview prompt.
				TargetableObject highlightedTarget = GetHighlightedTarget();
				if ( highlightedTarget != null &&
					highlightedTarget.IsHighlightable() )
				{
					if ( highlightedTarget.GetAlliance() == Alliance.Player )
					{
						if ( highlightedTarget as GridCharacter != null )
						{
							prompts.SetPrompt( "A", "Select" );
						}
						stats.SetPlayerStatsTarget( highlightedTarget );
					}
					else
					{
						stats.SetEnemyStatsTarget( highlightedTarget );
					}

					if ( highlightedTarget as GridCharacter != null )
					{
						prompts.SetPrompt( "B", "Preview" );
					}
				}
				prompts.SetPrompt( "Y", "End Turn" );
				prompts.SetPrompt( "RB", "Next Ally" );
				prompts.SetPrompt( "LB", "Last Ally" );
			}
			break;

			case Stage.Command:
			{
				prompts.ClearAllPrompts();
				stats.SetPlayerStatsTarget( m_CurrentCharacter );
				stats.ClearEnemyStatsTarget();
				attack.SetTarget( m_CurrentCharacter );
				arrow.ClearArrow();

				TargetableObject target = GetHighlightedTarget();
				if ( target == null || target.GetAlliance() == Alliance.Player )
				{
					GridPosition pos = GetHighlightedPosition();
					if ( m_RoutePlanner.IsValidDestination( pos ) )
					{
						// The move arrow shows how many shots the AP left after the move buys, by
						// integer division. AP 10, distance 4 and 3 AP per shot leave 6, giving "2
						// shots"; distance 8 leaves 2, giving "Move only".
						int distance = m_RoutePlanner.FindGridPositionInRoute( pos ).mShortestDistance;
						int remainder = m_CurrentCharacter.GetAP() - distance;
						int shots = remainder / m_CurrentCharacter.GetAPToFire();
						TALDEVANString remainderText = Text.GetNewString();

						if ( shots > 0 )
						{
							remainderText.Append( shots );
							if ( shots > 1 )
							{
								remainderText.Append( " shots" );
							}
							else
							{
								remainderText.Append( " shot" );
							}
						}
						else
						{
							remainderText.Set( "Move only" );
						}
						
						prompts.SetPrompt( "A", "Move" );
						arrow.SetArrow( m_CurrentCharacter.GetGridPosition(), pos, ALLY_ARROW_COLOUR, m_CurrentCharacter.GetAP(), distance, remainderText );
					}

					prompts.SetPrompt( "B", "Cancel" );
					if ( m_CurrentCharacter.IsAbilityCharged() )
					{
						prompts.SetPrompt( "X", "Ability" );
					}
					if ( Profile.GetCurrentProfile().m_Inventory.GetItems().Count > 0 )
					{
						prompts.SetPrompt( "Y", "Item" );
					}
					prompts.SetPrompt( "RB", "Next Target" );
					prompts.SetPrompt( "LB", "Last Target" );
				}
				else if ( target != m_CurrentCharacter && target.IsOpposingAlliance( m_CurrentCharacter.GetAlliance() ) && target.IsHighlightable() && m_ValidTargets.Contains( target ) )
				{
					// Target
					float estDamage = m_CurrentCharacter.EstimateAttackDamage( m_CurrentCharacter, target );
					// The attack arrow shows the estimated damage truncated to an integer, then
					// the number of shots: 37.8 with 2 shots reads "Est. Damage: 37 x2". The
					// arrow's cost is the AP to fire.
					TALDEVANString estDamageText = Text.GetNewString( "Est. Damage: " );
					estDamageText.Append( ( int ) estDamage );
					estDamageText.Append( " x" );
					estDamageText.Append( m_CurrentCharacter.GetNumShots() );

					prompts.SetPrompt( "A", "Attack" );
					stats.SetEnemyStatsTarget( target );
					arrow.SetArrow( m_CurrentCharacter.GetGridPosition(), GetHighlightedPosition(), ENEMY_ARROW_COLOUR, m_CurrentCharacter.GetAP(), m_CurrentCharacter.GetAPToFire(), estDamageText );
					prompts.SetPrompt( "B", "Cancel" );
					if ( m_CurrentCharacter.IsAbilityCharged() )
					{
						prompts.SetPrompt( "X", "Ability" );
					}
					if ( Profile.GetCurrentProfile().m_Inventory.GetItems().Count > 0 )
					{
						prompts.SetPrompt( "Y", "Item" );
					}
					prompts.SetPrompt( "RB", "Next Target" );
					prompts.SetPrompt( "LB", "Last Target" );
				}
			}
			break;

			case Stage.CharacterActivatedDialogue:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();

				if ( dialogue.IsWaitingForInput() )
				{
					prompts.SetPrompt( "A", "Continue" );
				}
			}
			break;

			case Stage.UseItem:
			{
				prompts.ClearAllPrompts();
				attack.ClearTarget();
				arrow.ClearArrow();

				prompts.SetPrompt( "A", "Select" );
				prompts.SetPrompt( "B", "Cancel" );
			}
			break;

			case Stage.PlaceItem:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();

				prompts.SetPrompt( "A", "Select" );
				prompts.SetPrompt( "B", "Cancel" );
				prompts.SetPrompt( "RB", "Next Target" );
				prompts.SetPrompt( "LB", "Last Target" );

				// During placement, only a player character under the cursor fills the stats
				// panel.
				TargetableObject target = GetHighlightedCharacter();
				if ( target != null && target.GetAlliance() == Alliance.Player )
				{
					stats.SetPlayerStatsTarget( target );
				}
			}
			break;

			case Stage.UseAbility:
			{
				prompts.ClearAllPrompts();
				attack.ClearTarget();
				arrow.ClearArrow();

				prompts.SetPrompt( "A", "Select" );
				prompts.SetPrompt( "B", "Cancel" );
			}
			break;

			case Stage.PlaceAbility:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();

				prompts.SetPrompt( "A", "Select" );
				prompts.SetPrompt( "B", "Cancel" );
				prompts.SetPrompt( "RB", "Next Target" );
				prompts.SetPrompt( "LB", "Last Target" );

				TargetableObject target = GetHighlightedCharacter();
				if ( target != null && target.GetAlliance() == Alliance.Player )
				{
					stats.SetPlayerStatsTarget( target );
				}
			}
			break;

			case Stage.ConfirmEndTurn:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();
			}
			break;

			case Stage.EndLevelDialogue:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();
				if ( dialogue.IsWaitingForInput() )
				{
					prompts.SetPrompt( "A", "Continue" );
				}
			}
			break;

			case Stage.ShowResults:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				if ( GuiManager.GetObjectivesResultsComponent().IsIdle() )
				{
					prompts.SetPrompt( "A", "Continue" );
				}
			}
			break;

			case Stage.ShowHighscores:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				prompts.SetPrompt( "A", "Continue" );
				prompts.SetPrompt( "B", "Continue" );
				prompts.SetPrompt( "RB", "Page Down" );
				prompts.SetPrompt( "LB", "Page Up" );
			}
			break;

			case Stage.CompleteFailed:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();
				prompts.SetPrompt( "A", "Return to Main Menu" );
			}
			break;

			case Stage.CompleteWaiting:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();

				prompts.SetPrompt( "A", "Continue" );
			}
			break;

			case Stage.Pause:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();

				prompts.SetPrompt( "A", "Select" );
				prompts.SetPrompt( "B", "Back" );
			}
			break;

			case Stage.Credits:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();
				prompts.SetPrompt( "B", "Skip" );
			}
			break;

			default:
			{
				prompts.ClearAllPrompts();
				stats.ClearAllTargets();
				attack.ClearTarget();
				arrow.ClearArrow();
			}
			break;
		}
	}

	// ==================================================================
	// Drawing functions
	// ==================================================================
	private void DrawValidTargetList( ActionType type )
	{
		// Draws a half-transparent square, red, blue or green by action type, lying flat over each
		// target in m_VisibleValidTargets. Each square is 1.0 wide and raised 0.003 above the
		// target square's world position.
		Color drawColour = Color.White;
		switch ( type )
		{
			case ActionType.Weapon:
			{
				drawColour = new Color( (byte) 255, (byte) 0, (byte) 0, (byte) 128 );
			}
			break;

			case ActionType.Ability:
			{
				drawColour = new Color( (byte) 0, (byte) 0, (byte) 255, (byte) 128 );
			}
			break;

			case ActionType.Item:
			{
				drawColour = new Color( (byte) 0, (byte) 255, (byte) 0, (byte) 128 );
			}
			break;
		}

		foreach ( TargetableObject target in m_VisibleValidTargets )
		{
			Vector3 worldPos = Grid.GetWorldPosition( target.GetGridPosition() );

			float halfWidth = 0.5f;
			float height = 0.003f;

			Primitives.AddQuad( worldPos + new Vector3( -halfWidth, height, -halfWidth ),
				worldPos + new Vector3( -halfWidth, height, halfWidth ),
				worldPos + new Vector3( halfWidth, height, -halfWidth ),
				worldPos + new Vector3( halfWidth, height, halfWidth ),
				drawColour );
		}
	}

	/// <summary>
	/// Draws four dashed ground lines from the character, rotated by its yaw. Two long ones run to
	/// (-5, 5) and (5, 5) in the reddish colour, and two short ones run to (-2, -2) and (2, -2) in
	/// the greenish one. Both alphas pulse as 155 + 50 sin, between 105 and 205.
	/// </summary>
	private void DrawQuadrants( GridCharacter character )
	{
		float girth = 0.006f;
		float radius = 0.03f;
		float dashDenom = 0.3f;
		float time = Time.GetTime();

		Color posColour = new Color( (byte) 200, (byte) 100, (byte) 100 );
		Color negColour = new Color( (byte) 100, (byte) 200, (byte) 100 );
		posColour.A = ( byte ) ( 155.0f + 50.0f * Math.Sin( time * ( float ) s_RangeGlowSpeed ) );
		negColour.A = ( byte ) ( 155.0f + 50.0f * Math.Sin( time * ( float ) s_RangeGlowSpeed ) );

		float animOffset = time * ( float ) s_RangeUvAnimSpeed;

		float rotation = character.GetCurrentRotation().X;
		Matrix orientation = Matrix.CreateFromYawPitchRoll( rotation, 0.0f, 0.0f );

		Vector3 start = character.GetMesh().GetPosition();
		start.Y = girth;

		Vector3 longPos = new Vector3( -5.0f, girth, 5.0f );
		Vector3 longNeg = new Vector3( 5.0f, girth, 5.0f );
		Vector3 shortPos = new Vector3( -2.0f, girth, -2.0f );
		Vector3 shortNeg = new Vector3( 2.0f, girth, -2.0f );

		longPos = Vector3.Transform( longPos, orientation );
		longNeg = Vector3.Transform( longNeg, orientation );
		shortPos = Vector3.Transform( shortPos, orientation );
		shortNeg = Vector3.Transform( shortNeg, orientation );

		Primitives.AddSoftDashedLine( start, start + longPos, radius, posColour, dashDenom, animOffset );
		Primitives.AddSoftDashedLine( start, start + longNeg, radius, posColour, dashDenom, animOffset );
		Primitives.AddSoftDashedLine( start, start + shortPos, radius, negColour, dashDenom, animOffset );
		Primitives.AddSoftDashedLine( start, start + shortNeg, radius, negColour, dashDenom, animOffset );
	}

	/// <summary>
	/// Outlines a max and min range around a square; max ranges above 30 are not drawn. In Preview
	/// both rings grow by the AP left after paying the action cost. Max 6, min 2, cost 4 and AP 10
	/// leave a remainder of 6, an outer ring of 12 and an inner ring of 2 - 1 - 6 = -5, which is
	/// skipped. If AP falls short, the remainder becomes 0 and the backing turns dark.
	/// </summary>
	private void DrawRange( int max_range, int min_range, int action_cost, ActionType type )
	{
		// Early out for invalid ranges
		if ( max_range > 30 )
		{
			return;
		}

		Color drawColour = Color.White;
		Color backingColour = BACKING_COLOUR;

		switch ( type )
		{
			case ActionType.Weapon:
			{
				drawColour = WEAPON_RANGE_COLOUR;
			}
			break;

			case ActionType.Ability:
			{
				drawColour = ABILITY_RANGE_COLOUR;
			}
			break;
			
			case ActionType.Item:
			{
				drawColour = ITEM_RANGE_COLOUR;
			}
			break;
		}

		if ( m_CurrentStage == Stage.Preview )
		{
			int remainder = m_CurrentCharacter.GetAP() - action_cost;
			if ( remainder < 0 )
			{
				backingColour = INVALID_BACKING_COLOUR;
				remainder = 0;
			}

			// Display both max and min
			GridPosition centre = m_CurrentCharacter.GetGridPosition();
			int outerRange = max_range + remainder;
			int innerRange = min_range - 1 - remainder;

			DrawRangeOutline( centre, outerRange, drawColour, backingColour );
			if ( innerRange > 0 )
			{
				DrawRangeOutline( centre, innerRange, drawColour, backingColour );
			}
		}
		else
		{
			// Outside Preview the ring is centred on the cursor, using the AP left after walking
			// there. AP 10, a route of 8 and a cost of 3 leave 2, so the backing turns dark.
			GridPosition pos = GetHighlightedPosition();
			// Remaining AP after moving to the cursor uses the route planner's path length, or
			// straight grid distance where the planner has no route.
			RoutePlanner.RoutePoint routePoint = m_RoutePlanner.FindGridPositionInRoute( pos );
			int remainderAP = m_CurrentCharacter.GetAP() - ( routePoint != null ? routePoint.mShortestDistance : m_CurrentCharacter.GetGridPosition().GridDistanceInt( pos ) );

			// Hovering over a live enemy centres the ring on the character itself, with its full
			// AP.
			GridCharacter target = GetHighlightedCharacter();
			if ( target != null && target.GetAlliance() == Alliance.Enemy && !target.IsDead() )
			{
				pos = m_CurrentCharacter.GetGridPosition();
				remainderAP = m_CurrentCharacter.GetAP();
			}

			if ( remainderAP < action_cost )
			{
				backingColour = INVALID_BACKING_COLOUR;
			}
			remainderAP = MathUtils.Clamp( remainderAP, 0, remainderAP );

			// Only display max
			int outerRange = max_range;
			// The inner ring sits one square inside the minimum range, so min 3 draws a ring at 2,
			// and min 1 draws no inner ring.
			int innerRange = min_range - 1;

			DrawRangeOutline( pos, outerRange, drawColour, backingColour );
			if ( innerRange > 0 )
			{
				DrawRangeOutline( pos, innerRange, drawColour, backingColour );
			}
		}
	}

	/// <summary>
	/// Draws a stepped outline of unit segments around the centre, each a half-thickness backing
	/// line under a scrolling dashed line. It starts range + 0.5 units towards -X and 0.5 towards
	/// -Z, then alternates a forward step and a sideways step. For range 2, perSide is 5, switchAt
	/// 10 and maxIter 20, giving 20 segments. The sideways direction flips after the 5th and 15th
	/// segments, the forward one after the 10th and 20th.
	/// </summary>
	private void DrawRangeOutline( GridPosition centre, int range, Color main_colour, Color backing_colour )
	{
		// Draw the weapon min/max range indicators
		float height = 0.005f;
		float time = Time.GetTime();
		// The colour arrives by value, so this pulsing alpha affects only this call.
		main_colour.A = ( byte ) ( 155.0f + 50.0f * Math.Sin( time * ( float ) s_RangeGlowSpeed ) );
		// The dash offset advances by this amount after each segment, so the dash pattern carries
		// on from one segment into the next.
		float widthDenom = 1.0f / ( float ) s_RangeDashSeperation;

		float animOffset = time * ( float ) s_RangeUvAnimSpeed;

		// Build the list of points along the arc
		Vector3 forward = new Vector3( 1.0f, 0.0f, 0.0f );
		Vector3 left = new Vector3( 0.0f, 0.0f, -1.0f );

		Vector3 pos = Grid.GetWorldPosition( centre );
		pos.X -= range * 1.0f;
		pos.Y = height;
		pos.X -= 0.5f;
		pos.Z -= 0.5f;

		Vector3 start = pos;

		int perSide = ( range * 2 ) + 1;
		int switchAt = perSide * 2;
		int maxIter = perSide * 4;
		for ( int i = 0; i < maxIter; ++i )
		{
			pos += forward;

			Primitives.AddSoftLineHorizontal( start, pos, ( float ) s_RangeThickness * 0.5f, backing_colour, false );
			Primitives.AddSoftDashedLine( start, pos, ( float ) s_RangeThickness, main_colour, ( float ) s_RangeDashSeperation, animOffset );

			animOffset += widthDenom;
			start = pos;

			++i;
			if ( i % switchAt == 0 )
			{
				forward *= -1.0f;
			}
			else if ( i % perSide == 0 )
			{
				left *= -1.0f;
			}

			pos += left;

			Primitives.AddSoftLineHorizontal( start, pos, ( float ) s_RangeThickness * 0.5f, backing_colour, false );
			Primitives.AddSoftDashedLine( start, pos, ( float ) s_RangeThickness, main_colour, ( float ) s_RangeDashSeperation, animOffset );

			animOffset += widthDenom;
			start = pos;

			if ( ( i + 1 ) % switchAt == 0 )
			{
				forward *= -1.0f;
			}
			else if ( ( i + 1 ) % perSide == 0 )
			{
				left *= -1.0f;
			}
		}
	}

	/// <summary>
	/// Virtual accessors over the cursor; the stage logic and drawing read the highlight through
	/// them rather than from the cursor directly.
	/// </summary>
	public virtual GridPosition GetHighlightedPosition()
	{
		return m_PlayerCursor.GetGridPosition();
	}

	public virtual GridCharacter GetHighlightedCharacter()
	{
		return m_PlayerCursor.GetHighlightedCharacter();
	}

	public virtual TargetableObject GetHighlightedTarget()
	{
		return m_PlayerCursor.GetHighlightedTarget();
	}

	/// <summary>
	/// Draws the grid, the current character highlight, the goal squares and the markers, then the
	/// overlays for the stage. Command adds the route, targets and weapon range, plus quadrant
	/// lines over a hovered enemy. Preview adds the route, range and quadrants. The placement
	/// stages add targets and a range outline, and Credits draws the credits. The surroundings and
	/// the cursor come last, with the cursor hidden during the AI stages.
	/// </summary>
	public override void Draw()
	{
		base.Draw();

		Grid.Draw();

		if ( m_CurrentCharacter != null )
		{
			m_CurrentCharacterHighlight.Draw( 0.0016f );
		}

		foreach ( FlashingHighlightSquare highlight in m_GoalSquares )
		{
			highlight.Draw( 0.003f );
		}

		foreach ( ObjectiveMarker marker in m_GoalMarkers )
		{
			marker.DrawOpaque();
		}

		switch ( m_CurrentStage )
		{
			case Stage.Command:
			{
				// Valid moves
				Profiler.Start( "RoutePlannerDraw" );
				m_RoutePlanner.Draw();
				Profiler.End();

				// Range highlights
				Profiler.Start( "DrawValidTargetList" );
				DrawValidTargetList( ActionType.Weapon );
				Profiler.End();

				Profiler.Start( "DrawWeaponRange" );
				DrawRange( m_CurrentCharacter.GetWeaponRangeMax(), m_CurrentCharacter.GetWeaponRangeMin(), m_CurrentCharacter.GetAPToFire(), ActionType.Weapon );
				Profiler.End();

				GridCharacter target = GetHighlightedCharacter();
				if ( target != null && target.GetAlliance() == Alliance.Enemy )
				{
					DrawQuadrants( target );
				}
			}
			break;

			case Stage.Preview:
			{
				// Preview can show an enemy, so the route is drawn only for player characters; the
				// range ring uses the previewed character's weapon.
				if ( m_CurrentCharacter.GetAlliance() == Alliance.Player )
				{
					m_RoutePlanner.Draw();
				}

				DrawRange( m_CurrentCharacter.GetWeaponRangeMax(), m_CurrentCharacter.GetWeaponRangeMin(), m_CurrentCharacter.GetAPToFire(), ActionType.Weapon );
				DrawQuadrants( m_CurrentCharacter );
			}
			break;

			case Stage.PlaceItem:
			{
				DrawValidTargetList( ActionType.Item );
				DrawRangeOutline( m_CurrentCharacter.GetGridPosition(), m_CurrentItem.GetRange(), ITEM_RANGE_COLOUR, BACKING_COLOUR );
			}
			break;

			case Stage.PlaceAbility:
			{
				DrawValidTargetList( ActionType.Ability );
				DrawRangeOutline( m_CurrentCharacter.GetGridPosition(), m_CurrentAbility.GetRange(), ABILITY_RANGE_COLOUR, BACKING_COLOUR );
			}
			break;

			case Stage.Credits:
			{
				DrawCredits();
			}
			break;
		}

		if ( m_Cityscape != null )
		{
			m_Cityscape.Draw();
		}

		if ( m_OuterWall != null )
		{
			m_OuterWall.Draw();
		}

		// Player GUI
		if ( m_CurrentStage != Stage.StartAITurn &&
			m_CurrentStage != Stage.StartAIAction &&
			m_CurrentStage != Stage.WaitingForAIMove )
		{
			m_PlayerCursor.Draw( 0.007f );
		}

		// Debug text shows the cursor's grid coordinates at screen position (50, 680).
		if ( ( bool ) s_DebugPrintCursorPos )
		{
			string cursorPos = string.Format( "Cursor pos ({0}, {1})", m_PlayerCursor.GetGridPosition().m_I, m_PlayerCursor.GetGridPosition().m_J );
			Text.AddText( Text.GetNewString( cursorPos ), 50.0f, 680.0f );
		}
	}

	/// <summary>
	/// Adds the cityscape's and the goal markers' shadows after the base mode's shadows.
	/// </summary>
	public override void DrawShadows()
	{
		base.DrawShadows();

		if ( m_Cityscape != null )
		{
			m_Cityscape.DrawShadows();
		}

		foreach ( ObjectiveMarker marker in m_GoalMarkers )
		{
			marker.DrawShadow();
		}
	}

	// ==================================================================
	// Puplic functions
	// ==================================================================
	public Cursor GetPlayerCursor()
	{
		return m_PlayerCursor;
	}

	public override bool IsPlayGameMode()
	{
		return true;
	}

	/// <summary>
	/// Fills in the squares the camera should keep in view. A grid camera override focus, such as
	/// the one set while objectives are shown, replaces everything else. During AI moves the acting
	/// alliance supplies the squares; otherwise the cursor is added, along with the current
	/// character and the attack target when they are set.
	/// </summary>
	public override void GetGridFocus( List<GridPosition> positions )
	{
		// Special case for grid camera
		if ( CameraManager.GetCurrentCamera() == CameraManager.s_GridCamera )
		{
			GridPosition? overridePos = CameraManager.s_GridCamera.GetOverrideFocusPos();
			if ( overridePos.HasValue )
			{
				positions.Add( CameraManager.s_GridCamera.GetOverrideFocusPos().Value );
				return;
			}
		}


		// Handle the player characters
		if ( m_CurrentStage == Stage.StartAIAction ||
			m_CurrentStage == Stage.WaitingForAIMove )
		{
			m_Alliances[( int ) m_CurrentAlliance].GetFocusPositions( positions );
		}
		else
		{
			positions.Add( m_PlayerCursor.GetGridPosition() );

			if ( m_CurrentCharacter != null )
			{
				positions.Add( m_CurrentCharacter.GetGridPosition() );
			}

			if ( m_TargetCharacter != null )
			{
				positions.Add( m_TargetCharacter.GetGridPosition() );
			}
		}
	}

	public override GridPosition? GetCursorPosition()
	{
		return new GridPosition?( m_PlayerCursor.GetGridPosition() );
	}

	/// <summary>
	/// Level extents used for the outer wall. With no level loaded it returns the cityscape bounds,
	/// or an empty box if there is none. With no surroundings it merges every cover mesh's
	/// transformed box. With a cityscape it returns the cityscape's bounds, and with a building it
	/// returns the building's box passed through MathUtils.ScaleTo with 1.5. Any case without data
	/// falls back to an empty BoundingBox.
	/// </summary>
	public override BoundingBox GetMeshExtents()
	{
		if ( m_LevelDef == null )
		{
			if ( m_Cityscape != null )
			{
				return m_Cityscape.GetBounds();
			}
			else
			{
				return new BoundingBox();
			}
		}

		switch ( m_LevelDef.m_LevelSurroundings )
		{
			case LevelSurroundings.None:
			{
				// Get the bounds of all the cover objects
				List<Cover> allCover = CoverManager.GetAllCover();
				if ( allCover.Count > 0 )
				{
					BoundingBox returnValue = allCover[0].GetMesh().GetTransformedBoundingBox();
					for ( int i = 1; i < allCover.Count; ++i )
					{
						returnValue = BoundingBox.CreateMerged( returnValue, allCover[i].GetMesh().GetTransformedBoundingBox() );
					}
					return returnValue;
				}
			}
			break;

			case LevelSurroundings.Cityscape:
			{
				if ( m_Cityscape != null )
				{
					return m_Cityscape.GetBounds();
				}
			}
			break;

			case LevelSurroundings.Building:
			{
				if ( m_SurroundingBuilding != null )
				{
					BoundingBox ret = m_SurroundingBuilding.GetTransformedBoundingBox();
					BoundingBox escapePod = MathUtils.ScaleTo( ret, 1.5f );
					return escapePod;
				}
			}
			break;
		}
		return new BoundingBox();
	}

	/// <summary>
	/// Skips straight to the end-of-level dialogue once the base handling has run.
	/// </summary>
	public override void DebugFinishLevel()
	{
		base.DebugFinishLevel();
		m_CurrentStage = Stage.EndLevelDialogueStart;
	}
}
