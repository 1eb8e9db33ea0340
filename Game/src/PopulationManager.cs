using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SkinnedModel;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps track of all of the characters in the level
/// </summary>
public class PopulationManager
{

    // GENERAL
    static List<GridCharacter> s_Population;
    /// <summary>
    /// Set by Init; every later character load goes through this manager.
    /// </summary>
    static ContentManager s_ContentManager;
    /// <summary>
    /// Reset at the start of each wave load and counted up only for enemies spawned in that wave.
    /// </summary>
    static int s_NumEnemiesThisWave;
    /// <summary>
    /// Counted once when wave 0 loads, then lowered when a later-wave enemy replaces one on the
    /// same tile; UnloadLevel zeroes it.
    /// </summary>
    static int s_NumEnemiesAllWaves;

    // Comparison
    public static GridPosition s_ComparePointGrid;

    private PopulationManager()
    {
    }

    /// <summary>
    /// Gets the number of enemies left in the current wave
    /// </summary>
    /// <returns>Th number of enemies left in the current wave</returns>
    public static int GetNumEnemiesThisWave()
    {
        // Not lowered here when an enemy dies; it only changes when a wave loads or the level
        // unloads.
        return s_NumEnemiesThisWave;
    }

    /// <summary>
    /// Gets the number of enemies left to fight in this level
    /// </summary>
    /// <returns>The number of enemies left in all of the remaining waves</returns>
    public static int GetNumEnemiesAllWaves()
    {
        return s_NumEnemiesAllWaves;
    }

    /// <summary>
    /// Initialise the PopulationManager
    /// </summary>
    /// <param name="content_manager">The content manager to use to load models</param>
    public static void Init(ContentManager content_manager)
    {
        s_ContentManager = content_manager;
        s_Population = new List<GridCharacter>();

        s_NumEnemiesThisWave = 0;
        s_NumEnemiesAllWaves = 0;

        s_ComparePointGrid = new GridPosition();
    }

    /// <summary>
    /// Gets the number of waves in the current level
    /// </summary>
    /// <param name="leveldef">The LevelDef of the current level</param>
    /// <returns>The number of waves in the level</returns>
    public static int GetNumWavesInLevel(LevelDef leveldef)
    {
        // Waves are numbered from zero, so the count is the highest wave used plus one; e.g. spawn
        // waves 0, 2 and 1 give 3. An empty character list still gives 1.
        int num_waves = 0;

        foreach (GridCharacterDef charDef in leveldef.mGridChars)
        {
            num_waves = Math.Max(num_waves, charDef.mSpawnWave);
        }

        return num_waves + 1;
    }

    /// <summary>
    /// Load the characters defined in the LevelDef
    /// </summary>
    /// <param name="levelDef">The LevelDef of the level</param>
    /// <param name="spawn_wave">The wave number to load</param>
    public static void LoadLevelDef(LevelDef levelDef, int spawn_wave)
    {
        // Only the per-wave count restarts; the all-waves total carries over from wave 0.
        s_NumEnemiesThisWave = 0;

        List<GridCharacterDef> charDefs = levelDef.GetCharList();

        // Note about the characters types used in this level
        List<string> char_types = new List<string>();

        // The level-wide enemy total and model preload happen once, on wave 0; loading wave 0
        // twice without UnloadLevel would add the enemies to the total again.
        if (spawn_wave == 0)
        {
            // Keep count of the total number of enemies in the level
            foreach (GridCharacterDef charDef in charDefs)
            {
                if (charDef.mAlliance == Alliance.Enemy)
                {
                    s_NumEnemiesAllWaves++;
                }
            }

            // Record the character types being used in this level
            foreach (GridCharacterDef charDef in charDefs)
            {
                // Linear Contains keeps each data name once so each model is loaded once below.
                if (!char_types.Contains(charDef.mDataName))
                {
                    char_types.Add(charDef.mDataName);
                }
            }

            // Force load the model file now
            foreach (string str in char_types)
            {
                // Returns null for a name with no matching type, which would throw on ModelFiles
                // below.
                CharacterType charType = CharacterTypes.GetCharacterType(str);

                // Load then Unload straight away so the model is read in at level start rather
                // than when its wave spawns.
                SkinnedMesh my_skinnedMesh = new SkinnedMesh(0.00001f);
                my_skinnedMesh.Load(s_ContentManager, charType.ModelFiles);
                my_skinnedMesh.Unload();
            }

        }

        // Add the grid characters
        foreach (GridCharacterDef charDef in charDefs)
        {
            // Only definitions for the requested wave are spawned; other waves wait for their own
            // call.
            if (charDef.mSpawnWave == spawn_wave)
            {
                // Check to see if there is already a grid character in this position
                GridCharacter existingCharacter = GetCharacter(charDef.mPosition);
                // An enemy already on the target tile is replaced: its mesh is unloaded, it leaves
                // the list and the level total drops by one. A non-enemy on the tile is left in
                // place and the new character is added alongside it.
                if (existingCharacter != null && existingCharacter.GetAlliance() == Alliance.Enemy)
                {
                    s_NumEnemiesAllWaves--;
                    existingCharacter.GetMesh().Unload();
                    s_Population.Remove(existingCharacter);
                }

                GridCharacter new_char = new GridCharacter(charDef);
                new_char.Load(s_ContentManager);
                s_Population.Add(new_char);

                if (charDef.mAlliance == Alliance.Enemy)
                {
                    s_NumEnemiesThisWave++;
                }
            }

        }

    }

    /// <summary>
    /// Unload the characters from the last level
    /// </summary>
    public static void UnloadLevel()
    {
        // Unload character meshes before deleting them (so BE can free up memory)
        while (s_Population.Count > 0)
        {
            // Each mesh is unloaded before its character leaves the list, so no mesh is dropped
            // while still loaded.
            s_Population[0].GetMesh().Unload();
            s_Population.RemoveAt(0);
        }

        // The loop has already emptied the list.
        s_Population.Clear();

        s_NumEnemiesThisWave = 0;
        s_NumEnemiesAllWaves = 0;
    }

    /// <summary>
    /// Update all of the game characters
    /// </summary>
    public static void Update()
    {
        Profiler.Start("PopManagerUpdate");

        // Update all of the open characters individually
        for (int i = 0; i < s_Population.Count; ++i)
        {
            s_Population[i].Update();
        }

        Profiler.End();
    }

    /// <summary>
    /// Draws all of the opaque parts of the game characters
    /// </summary>
    public static void DrawOpaque()
    {
        Profiler.Start("PopManagerOpaque");

        // Sort the list first
        s_Population.Sort(CompareCharacterDistanceCamera);

        // Set rendering state for post-processing
	    EffectManager.SetCurrentRenderTargetAsFrameBuffer();

        for (int i = 0; i < s_Population.Count; ++i)
        {
            s_Population[i].DrawOpaque();
        }

        Profiler.End();
    }

    /// <summary>
    /// Draws all of the transparent parts of the game characters
    /// </summary>
    public static void DrawTransparent()
    {
        Profiler.Start("PopManagerTransparent");
        // Back to front, in the order last sorted by DrawOpaque.
        for (int i = 0; i < s_Population.Count; ++i)
        {
            s_Population[i].DrawTransparent();
        }

        Profiler.End();
    }

    public static int CompareCharacterDistanceCamera(GridCharacter character1, GridCharacter character2)
    {
        // Get current camera
        Camera camera = CameraManager.GetCurrentCamera();

        // Same reference compares equal before any camera maths.
        if (character1 == character2)
        {
            return 0;
        }

        // Get distance for each character
        Matrix viewmatrix = camera.GetTransform();
        // Depth is the offset from the camera projected onto the view forward axis, not
        // straight-line distance, so characters beside the camera sort by how far ahead they are.
        float dist1 = Vector3.Dot(viewmatrix.Forward, character1.GetMesh().GetPosition() - camera.GetPosition());
        float dist2 = Vector3.Dot(camera.GetTransform().Forward, character2.GetMesh().GetPosition() - camera.GetPosition());

        // Larger depth returns -1 so farther characters sort first; equal depth returns 0.
        return (dist1 < dist2) ? 1 : (dist1 > dist2) ? -1 : 0;
    }

    /// <summary>
    /// Sorts nearest to s_ComparePointGrid first; set that field before sorting with this.
    /// </summary>
    public static int CompareCharacterDistanceGrid(TargetableObject object1, TargetableObject object2)
    {
        // Calculate the distances from the comparison point
        int objDist1 = s_ComparePointGrid.GridDistanceInt(object1.GetGridPosition());
        int objDist2 = s_ComparePointGrid.GridDistanceInt(object2.GetGridPosition());

        // Integer subtraction gives negative when object1 is nearer, e.g. distances 2 and 5 give
        // -3.
        return (objDist1 - objDist2);
    }

    /// <summary>
    /// Adds a character to the current list of active characters
    /// </summary>
    /// <param name="lDef">The character definition of the character to add</param>
    public static void AddCharacter(GridCharacterDef lDef)
    {
        GridCharacter new_char = new GridCharacter(lDef);

        new_char.Load(s_ContentManager);

        s_Population.Add(new_char);
    }

    /// <summary>
    /// Loads the character first because its mesh supplies the grid box; on a clash with cover or
    /// another character the mesh is unloaded and nothing is added.
    /// </summary>
    public static bool TryAddCharacter(GridCharacterDef def)
    {
        GridCharacter new_char = new GridCharacter(def);

        new_char.Load(s_ContentManager);

        GridBoundingBox bbox = new GridBoundingBox(new_char.GetMesh());

        // Zero border means only a direct overlap of grid boxes counts as a clash.
        int border = 0;
        if (CoverManager.CheckForGridCollisions(bbox, border) || 
            PopulationManager.CheckForGridCollisions(bbox, border))
        {
            new_char.GetMesh().Unload();
            new_char = null;

            return false;
        }

        s_Population.Add(new_char);

        return true;
    }

    /// <summary>
    /// Remove a character from the characters that are currently active
    /// </summary>
    /// <param name="lChar">The character to remove</param>
    public static void RemoveCharacter(GridCharacter lChar)
    {
        // The mesh is not unloaded here.
        s_Population.Remove(lChar);
    }

    /// <summary>
    /// Draws the shadows for all of the characters
    /// </summary>
    public static void DrawShadows()
    {
        for (int i = 0; i < s_Population.Count; ++i)
        {
            s_Population[i].DrawShadow();
        }
    }

    /// <summary>
    /// Gets a list of all of the GridCharacters
    /// </summary>
    /// <returns>List of all of the GridCharacters</returns>
    public static List<GridCharacter> GetAllCharacters()
    {
        // The live list is returned, so callers that add or remove change the population directly.
        return s_Population;
    }

    /// <summary>
    /// Gets a list of all the GridCharacters with a given alliance
    /// </summary>
    /// <param name="alliance">The alliance to filter by</param>
    /// <param name="list">An empty list which will be filled with the GridCharacters in alliance</param>
    public static void GetAllCharactersOfAlliance(Alliance alliance, List<GridCharacter> list)
    {
        // The list is cleared first, so any passed-in contents are lost.
        list.Clear();

        foreach (GridCharacter npc in s_Population)
        {
            if (npc.GetAlliance() == alliance)
            {
                list.Add(npc);
            }
        }
    }

    /// <summary>
    /// Gets a list of all the GridCharacters with a given alliance
    /// </summary>
    /// <param name="alliance">The alliance to filter by</param>
    /// <param name="list">An empty list which will be filled with the GridCharacters in alliance</param>
    public static void GetAllCharactersOfAlliance(Alliance alliance, List<TargetableObject> list)
    {
        // Unlike the overload above, this one does not clear the list, so results are appended to
        // whatever it holds.
        foreach (GridCharacter npc in s_Population)
        {
            if (npc.GetAlliance() == alliance)
            {
                list.Add(npc);
            }
        }
    }

    /// <summary>
    /// Returns the GridCharacter in the current level with the given name
    /// </summary>
    /// <param name="name">The GridCharacter to find</param>
    /// <returns>THe GridCharacter with the given name, if it exists</returns>
    public static GridCharacter GetCharacter(string name)
    {
        for (int i = 0; i < s_Population.Count; ++i)
        {
            // The name match ignores case.
            if (s_Population[i].m_Name.EqualsCaseInsensitive(name))
            {
                return s_Population[i];
            }
        }

        return null;
    }

    public static GridCharacter GetCharacter(GridPosition grid_position)
    {
        for (int i = 0; i < s_Population.Count; ++i)
        {
            if (s_Population[i].GetGridPosition().Equals(grid_position))
            {
                // Dead or dying enemies are skipped so their tile reads as free; non-enemies match
                // whatever their state.
                if (s_Population[i].GetAlliance() != Alliance.Enemy ||
                    !s_Population[i].IsDeadOrDying())
                {
                    return s_Population[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the total number of GridCharacter in the level
    /// </summary>
    /// <returns>The number of GridCharacter in the level</returns>
    public static int GetNumCharacters()
    {
        return s_Population.Count;
    }

    /// <summary>
    /// Gets the number of GridCharacter with a given alliance
    /// </summary>
    /// <param name="alliance">The alliance to filter by</param>
    /// <returns>The number of GridCharacter with the given alliance</returns>
    public static int GetNumCharactersOfAlliance(Alliance alliance)
    {
        int count = 0;

        foreach (GridCharacter npc in s_Population)
        {
            if (npc.GetAlliance() == alliance)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Gets the GridCharacter at a given index
    /// </summary>
    /// <param name="lIndex">The index of the GridCharacter to get</param>
    /// <returns>The GridCharacter at lIndex</returns>
    public static GridCharacter GetCharacter(int lIndex)
    {
        // Index must be within 0 to count minus one.
        return s_Population[lIndex];
    }

    public static bool CheckForCollisions(BoundingBox bounding_box)
    {
        // For each character
        foreach (GridCharacter unit in s_Population)
        {
            // Any overlap or containment counts as a collision; only fully separate boxes pass.
            if (unit.GetMesh().GetTransformedBoundingBox().Contains(bounding_box) != ContainmentType.Disjoint)
            {
                return true;
            }
        }

        return false;
    }

    public static bool CheckForGridCollisions(GridBoundingBox grid_bbox, int border)
    {
        // For each character
        foreach (GridCharacter unit in s_Population)
        {
            // A grid box is built from each mesh on every call.
            GridBoundingBox unit_bbox = new GridBoundingBox(unit.GetMesh());

            if (unit_bbox.Intersects(grid_bbox, border))
            {
                return true;
            }
        }

        return false;
    }
}
