/*
 * Runs a survival match. Initialise resets what the previous mode left behind, takes a snapshot of
 * the profile inventory and hands level building to LoadContentThreaded on a thread-pool thread.
 * That method marks content as loaded only as its last step. The loader picks a random floor,
 * lighting and 70 cover pieces, places the three-member player squad, and spawns the first wave
 * through SpawnNextWave. Each call to SpawnNextWave advances the wave counter and adds a larger,
 * more varied wave. FormatEndLevelScores turns waves, kills and elapsed time into a score for a
 * shared highscore table trimmed to 1000 entries, and Deinitialise restores the saved inventory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SwampLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class GameModeSurvival : GameModePlayGame
{
	/// <summary>
	/// Target combined brightness: the ambient light makes up whatever the two random directional
	/// lights leave short of this value.
	/// </summary>
	static float TOTAL_LIGHTING_MAGNITUDE = 3.0f;
    /// <summary>
    /// The player squad spawns on and around this cell, and every enemy spawn is measured against
    /// it for MIN_ENEMY_DISTANCE.
    /// </summary>
    static GridPosition STARTING_POS = new GridPosition(25,25);

    public static DebugItemFunction s_AddHighscores = new DebugItemFunction("Gameplay/GameModeSurvival/AddHighscores", AddHighscores);
    public static DebugItemFunction s_AddHighscoreAndSave = new DebugItemFunction("Gameplay/GameModeSurvival/AddHighscoreAndSave", AddHighscoreAndSave);

    /// <summary>
    /// After each new score is added, KeepSomeHighscores trims the stored table to this many
    /// entries.
    /// </summary>
    public const int MAX_SURVIVAL_HIGHSCORES = 1000;

    /// <summary>
    /// Wave n (zero-based) spawns ENEMIES_PER_WAVE*(n+1) enemies, capped at MAX_ENEMIES_IN_WAVE:
    /// wave 0 gets 3, wave 12 gets 39, and from wave 13 on the computed 42 or more is cut to 40.
    /// </summary>
    static int ENEMIES_PER_WAVE = 3;
    static int MAX_ENEMIES_IN_WAVE = 40;

    // We don't want to spawn enemies too close or they can't be avoided
    static int MIN_ENEMY_DISTANCE = 10;

    /// <summary>
    /// These are parallel arrays: index i gives both the display name and the data name of one
    /// enemy type, so they must keep the same length and order, and lower indices become available
    /// in earlier waves.
    /// </summary>
    static string[] ENEMY_NAMES         = {   "Trooper",            "Mech",            "Assassin",     "Elite Trooper",        "Stealth Mech",         "Elite Assassin"   };
    static string[] ENEMY_DATA_NAMES    = {   "Trooper_Helmet2",    "StrikeBot",       "Assassin",     "Trooper_Helmet2B",     "StealthStrikeBot",     "EliteAssassin"    };
    /// <summary>
    /// Indexed by wave, each entry is how many of the leading ENEMY_NAMES a wave may pick from:
    /// wave 0 allows only index 0, wave 6 allows 0 to 5, and from wave 7, past the table's end, all
    /// ENEMY_NAMES are used; no entry may exceed ENEMY_NAMES.Length.
    /// </summary>
    static int[] HIGHEST_ENEMY_PER_WAVE = { 1, 2, 3, 4, 5, 5, 6 };

    /// <summary>
    /// Height of the outer wall and the top of the box that GetMeshExtents reports.
    /// </summary>
    public const float WALL_HEIGHT = 20.0f;


    /// <summary>
    /// Debug helper: adds ten entries with random names and scores, tagged Statistic 6, without the
    /// filter, trim and save steps that FormatEndLevelScores runs.
    /// </summary>
    static public void AddHighscores( DebugItem item )
    {
        string[] names =
        {
            "Alice",
            "Bob",
            "Charles",
            "David",
            "Elizabeth",
            "Fran",
            "Georgina",
            "Helen",
            "Ivy",
            "Juliet",
            "WWWWWWWWWWWWWWW", // no scale
        };

        for( int i=0; i<10; ++i )
        {
            string name = names[ RandomNG.GetInt(names.Length) ];
            int score = RandomNG.GetInt(1000000);
            Highscores2.Highscore highscore = new Highscores2.Highscore( name, score );
            highscore.Statistic = 6;
            Highscores2.Storage.Instance.AddHighscoreSynchronous( highscore, false );
        }
    }

    /// <summary>
    /// Debug helper: adds one random entry, then runs the same filter, trim and save sequence as
    /// FormatEndLevelScores, so it exercises the whole save path.
    /// </summary>
    static public void AddHighscoreAndSave( DebugItem item )
    {
        string[] names =
        {
            "Katie",
            "Lavender",
            "Moosey Bear!!1",
            "Neallllllllllll",
            "Olivar",
            "Penelope",
            "Quinn",
            "MMMMMMMMMMMMMMM", // no scale
        };

        string name = names[ RandomNG.GetInt(names.Length) ];
        int score = RandomNG.GetInt(1000000);
        Highscores2.Highscore highscore = new Highscores2.Highscore( name, score );
        highscore.Statistic = 6;
        Highscores2.Storage.Instance.AddHighscoreSynchronous( highscore, false );
        Highscores2.Storage.Instance.KeepSomeHighscores( KeepOurVersionOnly );
        Highscores2.Storage.Instance.KeepSomeHighscores( MAX_SURVIVAL_HIGHSCORES );
        Highscores2.Storage.Instance.StartSaving();
    }

    /// <summary>
    /// Copy of the profile inventory, taken in Initialise and written back in Deinitialise, so item
    /// changes made during a survival run do not persist.
    /// </summary>
    InventoryItemType[] m_SavedInventory;

	public GameModeSurvival()
	{
	}

    public override void Initialise( ContentManager content )
    {
		TALDEVANLogger.Log(LogType.Info, "Initialising GameModeSurvival");

        BaseInitialise( content );

        Profile.GetCurrentProfile().m_Inventory.ToItemTypeArray( ref m_SavedInventory );

        m_PlayerCursor = new Cursor( new Color(240,248,255,130) );
        m_CurrentCharacterHighlight = new FlashingHighlightSquare( new Color(56,34,255,130 ) );

        m_CurrentStage = Stage.Loading;
        m_Turn = 0;
        m_CurrentCharacter = null;
        m_TargetCharacter = null;
        AudioManager.ClearMusic();
        Grid.Clear();


        // Leftovers from a previous mode (cityscape, goal markers, objectives) are torn down
        // before this mode builds its own level.
        if( m_Cityscape != null )
        {
            m_Cityscape.Deinitialise();
            m_Cityscape = null;
        }

        foreach( ObjectiveMarker goalMarker in m_GoalMarkers )
        {
            goalMarker.Deinitialise();
        }
        m_GoalMarkers.Clear();

        m_Objectives.Clear();

        Floor.Visible = true;
        Skybox.Visible = true;

        Fade.StartFadeIn( 1 );

        // Content is flagged as unloaded before the worker starts; LoadContentThreaded sets it
        // back to true as its last step, so anything that checks the flag sees a finished level.
        SetContentLoaded( false );
        StartLoadingScreen();
        // Level building runs on a thread-pool thread while this thread returns; the
        // one-millisecond sleep yields the current thread.
        ThreadPool.QueueUserWorkItem( new WaitCallback(LoadContentThreaded) );
        Thread.Sleep( 1 );
    }

    public override void LoadContentThreaded(object state)
    {
        BaseLoadContentThreaded( state );

        // Pins the loader to processor index 4; the scattered one-millisecond sleeps that follow
        // yield the CPU between loading steps.
        Thread.CurrentThread.SetProcessorAffinity( new int[] { 4 } );
        Thread.Sleep(1);


        Thread.Sleep(500);

        // The previous level's characters, cover and vehicles are cleared before anything new is
        // added to those managers.
        Camera.StopFocusChecks();
        PopulationManager.UnloadLevel();
        CoverManager.UnloadLevel();
        VehicleManager.UnloadLevel();
        Thread.Sleep(1);

        // Floor
        {
            string[] groundBlends =
            {
                "GroundBlendClay",
                "GroundBlendConcrete",
                "GroundBlendRoad"
            };
            string groundBlend = groundBlends[ RandomNG.GetInt( groundBlends.Length ) ];
            Floor.SetGroundBlend( groundBlend );
        }

        m_MusicTrack = "SurvivalMusic";

        m_Conversations = new List<ConversationTriggerDef>();
        // The first-time intro plays only while the play counter is 0, and FormatEndLevelScores
        // increments that counter at the end of each run.
        if( Profile.GetCurrentProfile().m_NumTimesPlayedSurvival == 0 )
        {
            m_Conversations.Add( new ConversationTriggerDef( ConversationTrigger.StartLevel, "SurvivalIntroFirstTime" ) );
        }
        else
        {
            m_Conversations.Add( new ConversationTriggerDef( ConversationTrigger.StartLevel, "SurvivalIntro" ) );
        }

        // Y is drawn from [-1, -0.1], so each light points downward, and each colour channel lies
        // in [0.6, 1].
        Lighting.SetLight1Direction(new Vector3(RandomNG.GetFloat(-1, 1), RandomNG.GetFloat(-1, -0.1f), RandomNG.GetFloat(-1, 1)));
        Lighting.SetLight1Colour(new Vector3(RandomNG.GetFloat(0.6f, 1), RandomNG.GetFloat(0.6f, 1), RandomNG.GetFloat(0.6f, 1)));

        Lighting.SetLight2Direction(new Vector3(RandomNG.GetFloat(-1, 1), RandomNG.GetFloat(-1, -0.1f), RandomNG.GetFloat(-1, 1)));
        Lighting.SetLight2Colour(new Vector3(RandomNG.GetFloat(0.6f, 1), RandomNG.GetFloat(0.6f, 1), RandomNG.GetFloat(0.6f, 1)));

        {
            // Each colour length lies between about 1.04 (all channels 0.6) and 1.73 (all channels
            // 1), so lightSum spans roughly 2.08 to 3.46. Two lengths of 1.2 give an ambient of
            // 3.0 - 2.4 = 0.6, while a sum of 3.2 would go negative and is raised to the 0.4
            // floor.
            float lightSum = (Lighting.GetLight1Colour().Length() + Lighting.GetLight2Colour().Length());
            Lighting.SetAmbientColour( Math.Max( TOTAL_LIGHTING_MAGNITUDE - lightSum, 0.4f ) );
        }

        m_GoalMarkers = new List<ObjectiveMarker>();

        {
            Objective objective;

            objective = new Objective();
            objective.m_Name = "Wave 1: Neutralise all enemies";
            objective.m_Type = Objective.Type.Survival;
            objective.m_CompletionAction = "SpawnNextWaveSurvival";
            m_Objectives.Add(objective);
            Thread.Sleep(1);
        }

        // Player
        PopulationManager.AddCharacter( new GridCharacterDef( "Paul",   "Paul",            0, STARTING_POS, Alliance.Player, false, false, 0 ) );
        // The other two squad members stand two cells either side of the leader on X; the enemy
        // distance check measures from STARTING_POS only, not from them.
        PopulationManager.AddCharacter( new GridCharacterDef( "Lina",   "BWom0002",        0, STARTING_POS+new GridPosition(2,0), Alliance.Player, false, false, 0 ) );
        PopulationManager.AddCharacter( new GridCharacterDef( "Errick", "Trooper_Head",    0, STARTING_POS+new GridPosition(-2,0), Alliance.Player, false, false, 0 ) );

        Trace.WriteLine( "PopManager load complete" );
        Thread.Sleep(1);

        // Place Cover
        string[] coverNames =
        {
            "Barrel",
            "Barrel2",
            "Barrel3",
            "ExplosiveBarrel",
            "Crate",
            "Crate2",
            "Crate3",
            "Bench",
            "CorrugatedFence",
            "CaseA",
            "CaseB",
            "CaseC",
            "RustyPipe",
            "DesertAntenna",
            "DesertHouseD",
            "DesertTowerA",
            "eolienne",
            "goldentower",
            "heliport",
            "junkyardruin",
            "turbine",
            "ruin1",
            "ruin2",
            "ruin3",
            "ruin4",
            "ruin5",
			"Barbed_1",
			"Barbed_2",
			"JunkyardBuilding5",
			"Cablecar",
			"BurntCar",
			"BurntHelicopter"
        };

        int numCoverNames = coverNames.Length;

        int maxCoverToPlace = 70;
        // The counter advances only when TryAddCover accepts a piece, so rejected random spots are
        // retried until 70 pieces are placed. A rejected attempt reuses its CoverN name on the
        // next try, which keeps the names Cover0 to Cover69.
        for ( int i=0; i<maxCoverToPlace; )
        {
            int coverNameIndex = RandomNG.GetInt( numCoverNames );
            CoverType type = CoverTypes.GetType( coverNames[coverNameIndex]  );

            GridPosition gp = new GridPosition( RandomNG.GetInt(Grid.GRID_WIDTH), RandomNG.GetInt(Grid.GRID_DEPTH) );
            int rotation = RandomNG.GetInt(4);
            CoverDef cDef = new CoverDef( String.Format( "Cover{0}", i ), type.TypeName, gp, rotation, NoGoType.BoundingBoxIsNoGo, 0, Alliance.None );
            if ( type.TypeName.Equals( "ExplosiveBarrel" ) )
            {
                cDef.mAlliance = Alliance.Enemy;
                cDef.mName = "Barrel";
            }
            if ( CoverManager.TryAddCover( cDef ) )
            {
                ++i;
            }
        }

        // Runs once after every cover piece is in place, so the blocked squares reflect the final
        // layout before enemies spawn and navigation is computed.
        CoverManager.BlockOutCoverAndNoGoSquares();

        Trace.WriteLine( "CoverManager load complete" );

        // Starts at -1 because SpawnNextWave increments before use, which makes the first wave
        // index 0 with 3 enemies.
        m_CurrentSpawnWave = -1;
        SpawnNextWave();
        Thread.Sleep(1);

        Trace.WriteLine( "VehicleManager load complete" );
        Thread.Sleep(1);

        m_PlayerCursor.SetGridPosition( STARTING_POS );

        CameraManager.SetCurrentCamera( CameraManager.s_GridCamera );
        CameraManager.s_GridCamera.SetRotation( MathHelper.ToRadians(180.0f) );
        CameraManager.s_GridCamera.SetFocusDistance( 5 );

        // The wall box spans the grid's horizontal extent and runs from ground level up to
        // WALL_HEIGHT.
        BoundingBox extent = GetMeshExtents();
        extent.Min.Y = 0;
        extent.Max.Y = WALL_HEIGHT;
        m_OuterWall = new OuterWall();
        m_OuterWall.Init( GameMode.s_ContentManager, extent );

        // Navigable squares are computed from the leader's cell only after cover and enemies have
        // been placed.
        Grid.SetNavigableSquares( PopulationManager.GetCharacter("Paul").GetGridPosition() );

        System.GC.Collect();
        Trace.WriteLine( "GameModeSurvival load complete" );

        SetContentLoaded( true );
		TALDEVANLogger.Log(LogType.Info, "GameModeSurvival load complete");
    }

    /// <summary>
    /// Filter passed to KeepSomeHighscores that keeps only entries tagged Statistic 6, the tag that
    /// every score written in this class carries.
    /// </summary>
    static public bool KeepOurVersionOnly( Highscores2.Highscore score )
    {
        if( score.Statistic == 6 )
            return true;
        return false;
    }

    public override void FormatEndLevelScores()
    {
        // Elapsed time is floored at 1, so the time penalty is at least 1 point.
        float timeTaken = Time.GetTime() - m_LevelStartTime;
        timeTaken = Math.Max( 1, timeTaken );

        // m_CurrentSpawnWave is the zero-based index of the wave in progress, which equals the
        // number of waves that came before it.
        int wavesSurvived = m_CurrentSpawnWave;
        int wavesScore = wavesSurvived * 5000;

        int enemiesDefeated = m_EnemiesDefeatedThisLevel;
        int enemiesScore = enemiesDefeated * 100;

        // Score is 5000 per wave, 100 per kill and minus 1 per unit of time, clamped at 0: wave
        // index 3, 25 kills and a time of 400 give 15000 + 2500 - 400 = 17100.
        int timeTakenScore = -(int)(timeTaken * 1);

        int totalScore = wavesScore + enemiesScore + timeTakenScore;
        if( totalScore < 0 )
            totalScore = 0;
        GuiManager.GetObjectivesResultsComponent().ShowSurvivalResults( wavesSurvived, wavesScore, enemiesDefeated, enemiesScore, timeTaken, timeTakenScore, totalScore );

        Highscores2.Highscore highscore = new Highscores2.Highscore( Profile.GetCurrentProfile().m_Gamertag, totalScore );
        highscore.Statistic = 6;
        // The new entry is added first, then entries from other modes are filtered out and the
        // table is trimmed, so the new score competes for a slot before the save starts.
        Highscores2.Storage.Instance.AddHighscoreSynchronous( highscore, false );
        Highscores2.Storage.Instance.KeepSomeHighscores( KeepOurVersionOnly );
        Highscores2.Storage.Instance.KeepSomeHighscores( MAX_SURVIVAL_HIGHSCORES );
        Highscores2.Storage.Instance.StartSaving();
        GuiManager.GetHighscoresComponent().SetPlayersLastScore( totalScore );

        // Counting the run here is what switches later runs to the regular intro.
        ++Profile.GetCurrentProfile().m_NumTimesPlayedSurvival;
    }

    public override bool SpawnNextWave()
    {
        ++m_CurrentSpawnWave;

        int enemiesToSpawn = ENEMIES_PER_WAVE * (m_CurrentSpawnWave+1);
        if ( enemiesToSpawn > MAX_ENEMIES_IN_WAVE )
            enemiesToSpawn = MAX_ENEMIES_IN_WAVE;

        // Each pass picks a type allowed for this wave and a random cell. Cells closer than
        // MIN_ENEMY_DISTANCE and characters that TryAddCharacter rejects are retried, since i
        // advances only on success.
        for ( int i=0; i<enemiesToSpawn; )
        {
            int numNames = ENEMY_NAMES.Length;
            if ( m_CurrentSpawnWave < HIGHEST_ENEMY_PER_WAVE.Length )
                numNames = HIGHEST_ENEMY_PER_WAVE[ m_CurrentSpawnWave ];

            int enemyIndex = RandomNG.GetInt( numNames );
            GridPosition gp = new GridPosition( RandomNG.GetInt(Grid.GRID_WIDTH), RandomNG.GetInt(Grid.GRID_DEPTH) );

            if ( gp.GridDistanceInt( STARTING_POS ) >= MIN_ENEMY_DISTANCE )
            {
                GridCharacterDef gcDef = new GridCharacterDef( ENEMY_NAMES[enemyIndex], ENEMY_DATA_NAMES[enemyIndex], 0, gp, Alliance.Enemy, false, false, 0 );
                if ( PopulationManager.TryAddCharacter( gcDef ) )
                {
                    ++i;
                }
            }
        }

        // Set activated
        foreach ( GridCharacter character in PopulationManager.GetAllCharacters() )
        {
            // Every character the population manager returns is flagged, not only the ones added
            // in this wave.
            character.m_AiActivated = true;
        }

        return true;
    }

    public override void Deinitialise()
    {
        // Restores the inventory snapshot from Initialise before the base class tears down.
        Profile.GetCurrentProfile().m_Inventory.FromItemTypeArray( ref m_SavedInventory );

        base.Deinitialise();
    }

    public override bool IsSurvivalMode()
    {
        return true;
    }

    public override void DebugFinishLevel()
    {
        // Fakes a finished run: a random wave index from 0 to 9, the enemy count that wave spawns
        // plus 0 to 4 extra (wave 4 gives 15 to 19), and 150 experience per enemy, then jumps to
        // the end-level dialogue.
        m_CurrentSpawnWave = RandomNG.GetInt( 10 );
        m_EnemiesDefeatedThisLevel = ( ENEMIES_PER_WAVE * (m_CurrentSpawnWave+1) ) + RandomNG.GetInt( 5 );
        m_ExpEarntThisLevel = m_EnemiesDefeatedThisLevel * 150;
        m_CurrentStage = Stage.EndLevelDialogueStart;
    }

    public override BoundingBox GetMeshExtents()
    {
        // The grid extents get their top raised to WALL_HEIGHT; LoadContentThreaded also forces
        // the bottom to 0 for the wall.
        BoundingBox bounds = Grid.GetGridExtents();
        bounds.Max.Y = WALL_HEIGHT;
        return bounds;
    }
}

/// <summary>
/// A cell highlight whose alpha pulses between MIN_ALPHA and MAX_ALPHA once per PULSE_TIME of
/// Time.GetTime; the pulse is computed in Draw, so Update is left empty.
/// </summary>
public class FlashingHighlightSquare : HighlightSquare
{
    const int MAX_ALPHA = 150;
    const int MIN_ALPHA = 50;

    int m_Alpha = MAX_ALPHA;
    const float PULSE_TIME = 1.0f;

    public FlashingHighlightSquare( Color colour )
    :base(colour)
    {   
    }

    public override void Update()
    {
    }

    public override void Draw(float height)
    {
        // The midpoint of 100 is added to cos(2π·t/PULSE_TIME) times half the range (50): t = 0
        // gives 150, t = 0.25 gives 100, t = 0.5 gives 50, and then it rises again.
        m_Alpha = ( MAX_ALPHA + MIN_ALPHA ) / 2  +  (int)( Math.Cos( Time.GetTime() / PULSE_TIME * Math.PI * 2 ) * ( MAX_ALPHA - MIN_ALPHA ) / 2 );

        Vector3 position = Grid.GetWorldPosition( m_GridPosition );

		// The corners lie 0.5 either side of the cell centre in X and Z, offset by height in Y.
		float halfSize = 0.5f;
		Color col = new Color();
		col = m_Colour;
		col.A = (byte)m_Alpha;
		Primitives.AddQuad(
			position + new Vector3( -halfSize, height, -halfSize ),
			position + new Vector3( -halfSize, height,  halfSize ),
			position + new Vector3(  halfSize, height, -halfSize ),
			position + new Vector3(  halfSize, height,  halfSize ),
			col);
    }
}
