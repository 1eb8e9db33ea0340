/*
 * Runs the level editor. It loads the level definition for the current profile and builds the
 * scene from it. Each frame it turns input actions into edits that change both the live objects
 * and the definition that OnSave writes back. Initialise tears down the previous level's
 * surroundings, markers and manager contents before loading the new ones. It then places the
 * camera and cursor and builds an outer wall from GetMeshExtents, so the surroundings must exist
 * before that call. Update routes input either to the tweak handlers or to the one-shot add,
 * cycle, rotate, delete and save handlers, and lets the cursor move only when no tweak is held.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
                 

public class GameModeEditor : GameMode
{
   Cursor m_Cursor;
   
   LevelDef m_LevelDef;
   
   protected Cityscape m_Cityscape;
   protected Mesh m_SurroundingBuilding;  
   protected OuterWall m_OuterWall;
   
   /// <summary>
   /// Live markers shown in the editor; their cells are also kept in
   /// m_LevelDef.m_GoalMarkerPositions, which is the list the definition holds for saving.
   /// </summary>
   protected List<ObjectiveMarker> m_GoalMarkers;
   
   /// <summary>
   /// IsLoading reports true only while the state is Loading, which Initialise sets at its start
   /// and replaces with Idle at its end.
   /// </summary>
   enum EditorState
   {
      None,
      Loading,
      Idle,
   }
   
   EditorState m_State;

   public GameModeEditor() : base()
   {
      m_Cursor = new Cursor(new Color(240, 0, 0, 130));
      m_LevelDef = null;
      m_SurroundingBuilding = null;  
      m_GoalMarkers = new List<ObjectiveMarker>();
      m_State = EditorState.None;
   }

   public override void Initialise(ContentManager content)
   {
      BaseInitialise(content);
      
      m_State = EditorState.Loading;
      
      {
         // The profile's level number picks the file, e.g. level 3 loads Level3Data.xml.
         int level_num = Profile.GetCurrentProfile().m_Level;
               
         String level_xml_file_name = String.Format("Level{0}Data.xml", level_num);
      
         m_LevelDef = LevelDef.CreateFromFile(level_xml_file_name);
      }

      Camera.StopFocusChecks();
      
      // Grid, cityscape, markers and manager contents from any earlier Initialise are cleared
      // before anything new is loaded.
      Grid.Clear();      
      if (m_Cityscape != null)
      {
         m_Cityscape.Deinitialise();
         m_Cityscape = null;
      }
      
      foreach (ObjectiveMarker goal in m_GoalMarkers)
      {
         goal.Deinitialise();
      }
      m_GoalMarkers.Clear();
      
      PopulationManager.UnloadLevel();
      CoverManager.UnloadLevel();
      VehicleManager.UnloadLevel();
      
      Floor.Visible = true;
      Skybox.Visible = true;

      switch (m_LevelDef.m_LevelSurroundings)
      {
         case LevelSurroundings.Cityscape:
         {
            // Both corners of the grid's box are scaled by 1.1 about the world origin, e.g. Min
            // (-20, 0, -20) becomes (-22, 0, -22), which widens the area handed to the cityscape.
            BoundingBox grid_extents = Grid.GetGridExtents();
            grid_extents.Min = grid_extents.Min * 1.1f;
            grid_extents.Max = grid_extents.Max * 1.1f;
            
            m_Cityscape = new Cityscape();
            m_Cityscape.Initialise(content, grid_extents, m_LevelDef.m_CityscapeSeed);
         }     
         break;
         
         case LevelSurroundings.Building:
         {
            CoverType type = CoverTypes.GetType(m_LevelDef.m_LevelSurroundingsType);
            // The surrounding building is added as a cover object at a fixed cell with the rest
            // marked no-go; its mesh is kept because GetMeshExtents measures it.
            Cover surrounding = CoverManager.AddCover(new CoverDef("Surrounding", type.TypeName, new GridPosition(25,25), 0, NoGoType.EverythingElseIsNoGo, 2, Alliance.None));
            m_SurroundingBuilding = surrounding.GetMesh();
            
         }
         break;
      }                       
      
      Lighting.SetLight1Direction(m_LevelDef.m_Light1Direction);               
		Lighting.SetLight1Colour(m_LevelDef.m_Light1Colour);		
		Lighting.SetLight2Direction(m_LevelDef.m_Light2Direction);
		Lighting.SetLight2Colour(m_LevelDef.m_Light2Colour);
		Lighting.SetAmbientColour(m_LevelDef.m_AmbientLight);     
       
      m_GoalMarkers = new List<ObjectiveMarker>();
      foreach (GridPosition goal_pos in m_LevelDef.m_GoalMarkerPositions)
      {
         var goal = new ObjectiveMarker(0.0001f);
         goal.Initialise(s_ContentManager);
         goal.SetPosition(goal_pos);
         m_GoalMarkers.Add(goal);
      }       
           
      {             
         // Every wave the population manager reports for this definition is loaded in turn, from
         // wave 0 upward.
         int num_waves = PopulationManager.GetNumWavesInLevel(m_LevelDef);
         for (int wave = 0; wave < num_waves; wave++)
         {
            PopulationManager.LoadLevelDef(m_LevelDef, wave);
         }
      }   
      
      CoverManager.LoadLevelDef(m_LevelDef);
      VehicleManager.LoadLevelDef(m_LevelDef);

      // The grid camera is made current and oriented from the definition, and the cursor is placed
      // at the level's start cell.
      CameraManager.SetCurrentCamera(CameraManager.s_GridCamera);
      m_Cursor.SetGridPosition(m_LevelDef.m_PlayerCursorStart);
      CameraManager.s_GridCamera.SetRotationDegrees(m_LevelDef.m_StartingCameraRotation);
      CameraManager.s_GridCamera.SetFocusDistance(5.0f);   
      
      // The mesh extents are flattened to a height range of 0 to 4 for the outer wall; for a level
      // with no surroundings and no cover this box is empty.
      var stats = GetMeshExtents();
      stats.Min.Y = 0.0f;
      stats.Max.Y = 4.0f;
      
      m_OuterWall = new OuterWall();
      m_OuterWall.Init(content, stats);      
      
      m_State = EditorState.Idle;
   }
   
   /// <summary>
   /// Refreshes the surroundings and markers, then sets depth of field to start at the
   /// camera-to-cursor distance with a fixed far value of 15. After that it handles editing input
   /// and the camera toggle.
   /// </summary>
   public override void Update()
   {
      if (m_Cityscape != null)
      {
         m_Cityscape.Update();
      }
   
      foreach (ObjectiveMarker goal in m_GoalMarkers)
      {
         goal.Update();
      }
      
      float min = (CameraManager.GetCurrentCamera().GetPosition() - m_Cursor.GetWorldPosition()).Length();
      float max = 15.0f;
      
      GraphicsManager.GetDoFComponent().SetDoFParameters(min, max, 0.0f);

      {
         // While a tweak action is held, the thumbstick adjusts the cover under the cursor instead
         // of moving the cursor, so the cursor update is skipped. Tweaking also takes priority
         // over every one-shot action.
         bool exit = false;
         
         if (InputManager.IsActionDown(InputManager.eAction.TweakPosition))
         {
            OnTweakPosition();
            exit = true;
         }
         else if (InputManager.IsActionDown(InputManager.eAction.TweakRotation))
         {
            OnTweakRotation();
            exit = true;
         }
         else
         {              
            // These checks are independent, so several actions pressed on the same frame all run,
            // in this order.
            if (InputManager.WasActionJustPressed(InputManager.eAction.AddChar))
            {
               OnAddCharacter();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.AddCover))
            {
               OnAddCover();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.AddVehicle))
            {
               OnAddVehicle();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.AddGoalMarker))
            {
               OnAddGoalMarker();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.SaveLevel))
            {
               OnSave();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.CycleCharacter))
            {
               OnCycleObject();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.RotateObject))
            {
               OnRotateObject();
            }
            if (InputManager.WasActionJustPressed(InputManager.eAction.DeleteObject))
            {
               OnDeleteObject();
            }
         } 
               
         if (!exit)
         {
            m_Cursor.Update();
         }
      }
      
      // Toggles between the grid and fly cameras; any other current camera is left unchanged.
      if (InputManager.WasActionJustPressed(InputManager.eAction.SwitchCam))
      {
         if (CameraManager.GetCurrentCamera() == CameraManager.s_GridCamera)
         {
            CameraManager.SetCurrentCamera(CameraManager.s_FlyCamera);
         }
         else if (CameraManager.GetCurrentCamera() == CameraManager.s_FlyCamera)
         {
            CameraManager.SetCurrentCamera(CameraManager.s_GridCamera);
         }  
      }
   }

   /// <summary>
   /// Removes the character, cover and vehicle at the cursor cell from both the level definition
   /// and their live managers, so one press can delete up to three objects.
   /// </summary>
   void OnDeleteObject()
   {
      {
         GridCharacter gridChar = PopulationManager.GetCharacter(m_Cursor.GetGridPosition());
                  
         if (gridChar != null)
         {
            GridCharacterDef def = gridChar.GetDef();
            m_LevelDef.RemoveCharDef(def);
            PopulationManager.RemoveCharacter(gridChar);
         }
      }
               
      {
         Cover cover = CoverManager.FindCoverAtPosition(m_Cursor.GetGridPosition());
      
         if (cover != null)
         {
            CoverDef def = cover.GetDef();
            m_LevelDef.RemoveCoverDef(def);
            CoverManager.RemoveCover(cover);            
         }
      }
      
       {
         Vehicle veh = VehicleManager.GetVehicleAtPosition(m_Cursor.GetGridPosition());
      
         if (veh != null)
         {
            VehicleDef def = veh.GetDef();
            m_LevelDef.RemoveVehicleDef(def);
            VehicleManager.RemoveVehicle(veh);         
         }
      }
   }

   /// <summary>
   /// Advances the character and the cover at the cursor to the next registered type, wrapping
   /// round; with 5 types, index 4 becomes (4 + 1) % 5 = 0. OnDefUpdated then applies the changed
   /// definition to the live object.
   /// </summary>
   void OnCycleObject()
   {
      {
         GridCharacter gridChar = PopulationManager.GetCharacter(m_Cursor.GetGridPosition());
                  
         if (gridChar != null)
         {
            GridCharacterDef def = gridChar.GetDef();
            int index = CharacterTypes.GetIndexOfType(def.mDataName);
            index++;
            index %= CharacterTypes.GetNumTypes();
            CharacterType type = CharacterTypes.GetType(index);
            def.ChangeType(type);
            gridChar.OnDefUpdated();
         }      
      }
      
      {
         Cover cover = CoverManager.FindCoverAtPosition(m_Cursor.GetGridPosition());
      
         if (cover != null)
         {
            CoverDef def = cover.GetDef();
            int index = CoverTypes.GetIndexOfType(def.mDataName);
            index++;
            index %= CoverTypes.GetNumTypes();
            CoverType type = CoverTypes.GetType(index);
            def.ChangeType(type);
            cover.OnDefUpdated();
         }      
      }   
   }

   /// <summary>
   /// Increments the stored rotation of the cover, character and vehicle at the cursor cell by one
   /// step each; each object's OnDefUpdated applies the new value.
   /// </summary>
   void OnRotateObject()
   {
      Cover cover = CoverManager.FindCoverAtPosition(m_Cursor.GetGridPosition());
      
      if (cover != null)
      {
         CoverDef def = cover.GetDef();
         def.mRotation++;
         cover.OnDefUpdated();
      }
      
      
      GridCharacter gridChar = PopulationManager.GetCharacter(m_Cursor.GetGridPosition());
               
      if (gridChar != null)
      {
         GridCharacterDef def = gridChar.GetDef();
         def.mStartingRotation++;
         gridChar.OnDefUpdated();
      }
      
      
      Vehicle veh = VehicleManager.GetVehicleAtPosition(m_Cursor.GetGridPosition());
      
      if (veh != null)
      {
         VehicleDef def = veh.GetDef();
         def.mRotation++;
         veh.OnDefUpdated();
      }
      
   }

   /// <summary>
   /// Writes the definition to a file named by the profile's level data index, e.g. index 2 gives
   /// Level2Data.xml.
   /// </summary>
   void OnSave()
   {     
      int level_data_index = Profile.GetCurrentProfile().GetLevelDataIndex();
      string xml_file_name = String.Format("Level{0}Data.xml", level_data_index);
      
      m_LevelDef.Save(xml_file_name);
   }

   /// <summary>
   /// Scale factors applied to the thumbstick X value on each frame a tweak is held.
   /// </summary>
   static float POSITION_TWEAK_SPEED = 0.1f;
   static float ROTATION_TWEAK_SPEED = 0.01f;

   /// <summary>
   /// Shifts the cover under the cursor along one axis chosen by the held face button: A or none
   /// gives X, Y gives Y, X gives Z. The step is stick X times 0.1 per frame, so stick 0.5 with Y
   /// held adds (0, 0.05, 0) to mPosTweak.
   /// </summary>
   void OnTweakPosition()
   {
      GamePadState gamepad_state = GamePad.GetState(InputManager.GetControllingPlayerIndex());
      
      Cover cover = CoverManager.FindCoverAtPosition(m_Cursor.GetGridPosition());
      
      if (cover != null)      
      {
         Vector3 vectorMag = Vector3.UnitX;
         
         if (InputManager.IsButtonDown(Buttons.A))
         {
            vectorMag = Vector3.UnitX;
         }
         else if (InputManager.IsButtonDown(Buttons.Y))
         {
            vectorMag = Vector3.UnitY;
         }
         else if (InputManager.IsButtonDown(Buttons.X))
         {
            vectorMag = Vector3.UnitZ;
         }
      
         CoverDef def = cover.GetDef();
         def.mPosTweak += gamepad_state.ThumbSticks.Left.X * vectorMag * POSITION_TWEAK_SPEED;
         cover.OnDefUpdated();
      }      
   }
   
   /// <summary>
   /// Uses the same axis selection as OnTweakPosition but adds to mRotationTweak, at 0.01 per full
   /// stick deflection per frame.
   /// </summary>
   void OnTweakRotation()
   {
      GamePadState gamepad_state = GamePad.GetState(InputManager.GetControllingPlayerIndex());
      
      Cover cover = CoverManager.FindCoverAtPosition(m_Cursor.GetGridPosition());
      
      if (cover != null)      
      {
         Vector3 vectorMag = Vector3.UnitX;
         
         if (InputManager.IsButtonDown(Buttons.A))
         {
            vectorMag = Vector3.UnitX;
         }
         else if (InputManager.IsButtonDown(Buttons.Y))
         {
            vectorMag = Vector3.UnitY;
         }
         else if (InputManager.IsButtonDown(Buttons.X))
         {
            vectorMag = Vector3.UnitZ;
         }
      
         CoverDef def = cover.GetDef();
         def.mRotationTweak += gamepad_state.ThumbSticks.Left.X * vectorMag * ROTATION_TWEAK_SPEED;
         cover.OnDefUpdated();
      }      
   }
   
   /// <summary>
   /// Each add handler creates a definition of type index 0 at the cursor cell. It registers it in
   /// the level definition, so it is saved, and in the live manager, so it appears at once.
   /// </summary>
   void OnAddCharacter()
   {
      CharacterType type = CharacterTypes.GetType(0);
      GridCharacterDef def = new GridCharacterDef("Name-TODO", type.TypeName, 0, m_Cursor.GetGridPosition(), Alliance.None, false, false, 0);
      
      m_LevelDef.AddCharDef(def);
      PopulationManager.AddCharacter(def);
   }
   
   void OnAddCover()
   {
      CoverType type = CoverTypes.GetType(0);
      CoverDef def = new CoverDef("Name-TODO", type.TypeName, m_Cursor.GetGridPosition(), 0, NoGoType.BoundingBoxIsNoGo, 0, Alliance.None);
      
      m_LevelDef.AddCoverDef(def);
      CoverManager.AddCover(def);
   }
   
   void OnAddVehicle()
   {
      VehicleType type = VehicleTypes.GetType(0);
      // New vehicles start on the enemy alliance, while new characters and cover start with none.
      VehicleDef def = new VehicleDef("Name-TODO", type.TypeName, m_Cursor.GetGridPosition(), 0, Alliance.Enemy, false);

      m_LevelDef.AddVehicleDef(def);
      VehicleManager.AddVehicle(def);
   }   

   /// <summary>
   /// The marker is shown immediately and its cell is appended to the definition's goal positions.
   /// </summary>
   void OnAddGoalMarker()
   {
      var goal = new ObjectiveMarker(0.0001f);
      goal.Initialise(s_ContentManager);
      goal.SetPosition(m_Cursor.GetGridPosition());
      m_GoalMarkers.Add(goal);
      
      m_LevelDef.m_GoalMarkerPositions.Add(m_Cursor.GetGridPosition());
   }   
   
   /// <summary>
   /// Draws the grid, surroundings, wall and cursor, then a readout of the cursor's grid
   /// coordinates at screen position (50, 680), and finally the goal markers.
   /// </summary>
   public override void Draw()
   {
      Grid.Draw();
     
      if (m_Cityscape != null)
      {
         m_Cityscape.Draw();
      }
      
      if (m_OuterWall != null)
      {
         m_OuterWall.Draw();
      }
      
      m_Cursor.Draw(0.001f);
      
      {
         String debug_text = String.Format("Cursor pos ({0}, {1})", 
                                           m_Cursor.GetGridPosition().m_I, 
                                           m_Cursor.GetGridPosition().m_J);

         Text.AddText(Text.GetNewString(debug_text), 50, 680);        
      }
      
      foreach (ObjectiveMarker goal in m_GoalMarkers)
      {
         goal.DrawOpaque();
      }
   }
   
   public override void DrawShadows()
   {
      base.DrawShadows();
      
      if (m_Cityscape != null)
      {
         m_Cityscape.DrawShadows();
      }
      
      foreach (ObjectiveMarker goal in m_GoalMarkers)
      {
         goal.DrawShadow();
      }      
   }
   
   public Cursor GetPlayerCursor()
   {
      return m_Cursor;
   }
   
   public override bool IsEditorMode()
   {
      return true;
   }
   
   public override GridPosition? GetCursorPosition()
   {
      return m_Cursor.GetGridPosition();
   }
   
   /// <summary>
   /// Without a definition, falls back to the cityscape bounds or an empty box. With no
   /// surroundings, merges every cover's transformed box, so covers spanning X 0–2 and 5–8 give X
   /// 0–8; with no cover it drops through to the empty box. A surrounding building's box goes
   /// through MathUtils.ScaleTo with 1.5.
   /// </summary>
   public override BoundingBox GetMeshExtents()
   {
      if (m_LevelDef == null)
      {
        if (m_Cityscape != null)
        {
           return m_Cityscape.GetBounds();
        }
        
        return new BoundingBox();
      }  
   
      switch (m_LevelDef.m_LevelSurroundings)
      {
         case LevelSurroundings.None:
         {
            var covers = CoverManager.GetAllCover();
            
            if (covers.Count > 0)
            {
               BoundingBox merge_box = covers[0].GetMesh().GetTransformedBoundingBox();
               
               for (int i = 1; i < covers.Count ; i++)
               {
                  merge_box = BoundingBox.CreateMerged(merge_box, covers[i].GetMesh().GetTransformedBoundingBox());  
               }
               
               return merge_box;
            }
         }   
         break;
         
         case LevelSurroundings.Cityscape:
         return m_Cityscape.GetBounds();
         
         case LevelSurroundings.Building:
         {
            BoundingBox box = m_SurroundingBuilding.GetTransformedBoundingBox();
            
            BoundingBox scaled_hardcoded_floor = MathUtils.ScaleTo(box, 1.5f);
            return scaled_hardcoded_floor;
         }
      }
      
      return new BoundingBox();
   }
   
   public override bool IsLoading()
   {
      if (m_State == EditorState.Loading)
      {
         return true;
      }
      
      return false;
   } 
}
