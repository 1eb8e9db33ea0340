/*
 * Moves a grid-cell highlight around the level with the left thumbstick or arrow keys. Each step
 * is turned from camera-relative into grid axes using the camera's facing. Update reads input each
 * frame, but only while no choice, confirm or dialogue component is active, and then calls Move.
 * Move snaps the camera's forward vector to the nearest of four horizontal axes and shifts the
 * grid position. It then reverts blocked cells in play mode, plays a sound, and stamps the time
 * that limits how often a held stick repeats.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
                 

public class Cursor : FlashingHighlightSquare
{
   /// <summary>
   /// Stick deflection on an axis must exceed this magnitude before it counts, so an X of -0.15 is
   /// ignored while -0.25 moves left.
   /// </summary>
   const float MOVE_DEADZONE = 0.2f;

   double m_LastMoveTime;
   /// <summary>
   /// Seconds that must pass after any Move before a held thumbstick moves again; arrow keys ignore
   /// this because they fire only on the frame the key goes down.
   /// </summary>
   const double MOVE_REPEAT_DELAY = 0.2f;
 
   List<GridPosition> m_ValidPositions;

   public Cursor(Color cursor_colour) : base(cursor_colour)
   {
      m_LastMoveTime = 0.0;
      m_ValidPositions = new List<GridPosition>(128);
   }

   public void ClearValidPositionsList()
   {
      m_ValidPositions.Clear();
   }

   public void AddValidPositions(List<RoutePlanner.RoutePoint> valid_positions)
   {
      foreach (RoutePlanner.RoutePoint pos in valid_positions)
      {
         m_ValidPositions.Add(pos.mPos);
      }
   } 
   
   public void AddValidPositions(List<TargetableObject> valid_positions)
   {
      foreach (TargetableObject pos in valid_positions)
      {
         m_ValidPositions.Add(pos.GetGridPosition());
      }
   }
   
   /// <summary>
   /// The base update always runs, but all movement is skipped while any of the three dialog
   /// components reports itself active.
   /// </summary>
   public override void Update()
   {
      base.Update();

      bool dialog_open = GuiManager.GetChoiceComponent().IsActive() ||
                         GuiManager.GetConfirmComponent().IsActive() ||
                         GuiManager.GetDialogueComponent().IsActive();
   
      if (!dialog_open)
      {        
         GamePadState gamepad_state = GamePad.GetState(InputManager.GetControllingPlayerIndex());
         // Computed once per frame, so a diagonal stick push can move on both axes in the same
         // frame even though the first Move resets the timer.
         bool move_repeat_elapsed = (Time.GetTime() > m_LastMoveTime + MOVE_REPEAT_DELAY);

         //  left
         if ((gamepad_state.ThumbSticks.Left.X < -MOVE_DEADZONE && move_repeat_elapsed)||
             (InputManager.WasKeyJustPressed(Keys.Left) && 
              !InputManager.IsKeyDown(Keys.LeftShift) && 
              !InputManager.IsKeyDown(Keys.RightShift)))
         {
            // Arrow keys move only while neither Shift key is held, and each direction is tested
            // independently, so opposite inputs pressed in one frame both apply.
            Move(-1, 0);
         }
         
         //  right
         if ((gamepad_state.ThumbSticks.Left.X > MOVE_DEADZONE && move_repeat_elapsed)||
             (InputManager.WasKeyJustPressed(Keys.Right) && 
              !InputManager.IsKeyDown(Keys.LeftShift) && 
              !InputManager.IsKeyDown(Keys.RightShift)))
         {
            Move(1, 0);
         }

         //  up
         if ((gamepad_state.ThumbSticks.Left.Y > MOVE_DEADZONE && move_repeat_elapsed)||
             (InputManager.WasKeyJustPressed(Keys.Up) && 
              !InputManager.IsKeyDown(Keys.LeftShift) && 
              !InputManager.IsKeyDown(Keys.RightShift)))
         {
            Move(0, -1);
         }

         //  down
         if ((gamepad_state.ThumbSticks.Left.Y < -MOVE_DEADZONE && move_repeat_elapsed)||
             (InputManager.WasKeyJustPressed(Keys.Down) && 
              !InputManager.IsKeyDown(Keys.LeftShift) && 
              !InputManager.IsKeyDown(Keys.RightShift)))
         {
            Move(0, 1);
         }
      }
   }

   /// <summary>
   /// Takes a step relative to the camera: right_of_camera is sideways, and forward_of_camera uses
   /// the sign Update passes, where up is -1.
   /// </summary>
   public void Move(int right_of_camera, int forward_of_camera)
   {
      GridPosition original_position = m_GridPosition;
   
      Vector3 forward = CameraManager.GetCurrentCamera().GetTransform().Forward;
   
      float[] alignment = new float[4];
      // Dot products with -Z, +X, +Z and -X measure how closely the camera looks along each
      // horizontal axis. For forward (0.6, 0, -0.8) the values are 0.8, 0.6, -0.8, -0.6, so case 0
      // wins.
      alignment[0] = Vector3.Dot(forward, new Vector3(0.0f, 0.0f, -1.0f));
      alignment[1] = Vector3.Dot(forward, new Vector3(1.0f, 0.0f, 0.0f));
      alignment[2] = Vector3.Dot(forward, new Vector3(0.0f, 0.0f, 1.0f));
      alignment[3] = Vector3.Dot(forward, new Vector3(-1.0f, 0.0f, 0.0f));
   
   
      int best_alignment = 0;
      float best_alignment_value = alignment[0];
   
      for (int i = 1; i < 4; i++)
      {
         // Strictly greater, so on a tie the lower index is kept.
         if (alignment[i] > best_alignment_value)
         {
            best_alignment = i;
            best_alignment_value = alignment[i];
         }
      }
      
      switch(best_alignment)
      {
         case 0:
         {
            m_GridPosition.m_I += right_of_camera;
            m_GridPosition.m_J += forward_of_camera;
         }
         break;
         
         case 1:
         {
            m_GridPosition.m_I -= forward_of_camera;
            m_GridPosition.m_J += right_of_camera;
         }
         break;
         
         case 2:
         {
            m_GridPosition.m_I -= right_of_camera;
            m_GridPosition.m_J -= forward_of_camera;
         }
         break;
         
         case 3:
         {
            m_GridPosition.m_I += forward_of_camera;
            m_GridPosition.m_J -= right_of_camera;
         }
         break;
      }  
      
      // A destination that is not navigable is rejected by restoring the saved position, but only
      // when the current mode reports play mode.
      if (GameModeManager.GetCurrentMode().IsPlayGameMode() && !Grid.IsCursorNavigable(m_GridPosition))
      {
         m_GridPosition = original_position;
      }
   
      // A rejected step still plays the second sound, so the player hears that the cursor did not
      // move.
      if (m_GridPosition != original_position)
      {
         AudioManager.PlaySoundEffect("UI_SoftClick");
      }
      else
      {
         AudioManager.PlaySoundEffect("UI_Cancel");
      }
      
      // Stamped even when the move was rejected, so a held stick keeps retrying at the repeat rate
      // rather than every frame.
      m_LastMoveTime = Time.GetTime();
   }
} 
