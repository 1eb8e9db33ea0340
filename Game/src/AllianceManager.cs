using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

public class AllianceManager
{
    /// <summary>
    /// Seconds the camera rests on the acting character before it fires or runs. It can be tuned
    /// between 0 and 10.
    /// </summary>
    public static DebugFloat s_PauseOnCharacterTime = new DebugFloat("AI/PauseOnCharTime", 0.65f, 0.0f, 10.0f, 0.02f);

    private enum State
    {
        None,
        PauseOnCharacterFire, // Viewing the Character Performing The Action Then Facing The Target
        PauseOnCharacterRun,  // Viewing the Character Performing The Action
        FollowCharacter, // Viewing the Character As He Follows His Path
        WaitingForCamera,
        WaitingForAnimation
    }

    public Alliance m_Alliance;
    public GridCharacter m_CurrentCharacter;
    public TargetableObject m_CurrentTarget;
    bool m_SpecialAttack; // If True, this character is performing a special attack.

    List<GridCharacter> m_AllianceCharacters;
    List<TargetableObject> m_Targets;
    List<TargetableObject> m_ValidTargets;

    GridPosition m_TargetPos;
    RoutePlanner m_RoutePlanner;

    State m_State;
    float m_StateStartTime;

    public AllianceManager(Alliance alliance)
    {
        m_Alliance = alliance;
        m_CurrentCharacter = null;
        m_CurrentTarget = null;
        m_SpecialAttack = false;

        m_AllianceCharacters = new List<GridCharacter>();
        m_Targets = new List<TargetableObject>();
        m_ValidTargets = new List<TargetableObject>(32);

        m_TargetPos = new GridPosition();
        m_RoutePlanner = new RoutePlanner();

        m_State = State.None;
        m_StateStartTime = 0.0f;
    }

    /// <summary>
    /// Check if any character of this alliance manager spotted the 
    /// given opposing character.
    /// </summary>
    /// <param name="opposing_character"></param>
    /// <param name="new_position"></param>
    public void CheckCharacterSpotted(GridCharacter opposing_character, GridPosition new_position)
    {
        // A stealthed opponent is never spotted, so the alliance list is not even fetched.
        if (opposing_character.IsStealthActive())
            return;

        PopulationManager.GetAllCharactersOfAlliance(m_Alliance, m_AllianceCharacters);

        foreach (GridCharacter character in m_AllianceCharacters)
        {
            // Characters already under AI control are skipped, so Alert fires once per character.
            // Those set with mNeverActivates are never alerted.
            if (character.IsDead() == false && 
                character.IsStunned() == false && 
                opposing_character.IsStealthActive() == false &&
                character.m_AiActivated == false && 
                character.CanSpot(new_position) &&
                !character.GetDef().mNeverActivates )
            {
                // Set the facing directly so that it does not cause the character to rotate.
                character.SetFacing(new_position);
                character.Alert();
            }
        }
    }

    public void StartTurn()
    {
        // This list and m_Targets are filled only here. DoNextMove works from the snapshot taken
        // at the start of the turn.
        PopulationManager.GetAllCharactersOfAlliance(m_Alliance, m_AllianceCharacters);

        m_Targets.Clear();

        foreach (GridCharacter character in PopulationManager.GetAllCharacters())
        {
            // Don't Blatantly Target Allies ("Enemies")
            if (character.IsOpposingAlliance(m_Alliance) && character.IsTargetable() && character.GetAlliance() != Alliance.Ally)
            {
                m_Targets.Add(character);
            }
        }

        foreach (Vehicle vehicle in VehicleManager.GetAllVehicles())
        {
            // Don't Blatantly Target Allies ("Enemies")
            if (vehicle.IsOpposingAlliance(m_Alliance) && vehicle.IsTargetable() && vehicle.GetAlliance() != Alliance.Ally)
            {
                m_Targets.Add(vehicle);
            }
        }
    }

    /// <summary>
    /// Alliances other than Enemy and Ally never act, and return false right away.
    /// </summary>
    public bool DoNextMove()
    {
        if (m_Alliance == Alliance.Enemy)
        {
            return DoNextMoveAggressive();
        }
        else if (m_Alliance == Alliance.Ally)
        {
            return DoNextMovePassive();
        }

        return false;
    }

    /// <summary>
    /// Returns true once it picks an action for one character. The caller then polls
    /// HasMoveFinished, and calls this again until it returns false.
    /// </summary>
    public bool DoNextMoveAggressive()
    {
        m_CurrentCharacter = null;
        m_CurrentTarget = null;
        m_TargetPos = new GridPosition();
        m_SpecialAttack = false;

        // Check For Special Attacks
        foreach (GridCharacter character in m_AllianceCharacters)
        {
            if (character.IsDead() || character.IsStunned())
            {
                continue;
            }

            // Special Attacks
            if (character.GetSpecialAttack() != null && character.GetSpecialAttack().Length > 0)
            {
                if (character.GetSpecialAttack().Equals("AutoRifle") == true)
                {
                    // An AutoRifle character with no AP or no targets is skipped. Its
                    // special-attack branch means it never falls through to a normal attack.
                    if (character.GetAP() <= 0 || m_Targets.Count == 0)
                    {
                        continue;
                    }

                    // Setup The Move To Auto Shoot
                    m_CurrentCharacter = character;
                    m_SpecialAttack = true;

                    // Find The Closest Enemy To Kill With Auto-Gun
                    m_CurrentTarget = m_Targets[0];
                    GridPosition posI = m_CurrentCharacter.GetGridPosition();
                    int distI = posI.GridDistanceInt(m_CurrentTarget.GetGridPosition());

                    for (int i = 1; i < m_Targets.Count; ++i)
                    {
                        int newDist = m_CurrentCharacter.GetGridPosition().GridDistanceInt(m_Targets[i].GetGridPosition());
                        // A closer target is only taken if it is not in cover from the shooter,
                        // since the burst only hurts targets out of cover.
                        if (newDist < distI && !m_Targets[i].IsInCover(m_CurrentCharacter.GetGridPosition()))
                        {
                            m_CurrentTarget = m_Targets[i];
                            distI = newDist;
                        }
                    }

                    // Set The Variables
                    m_State = State.PauseOnCharacterFire;
                    m_StateStartTime = Time.GetTime();
                    return true;
                }
            }
            else // Not A Special Attack, Finish With Normal Attacks
            {
                // Attack Once.
                int ap = character.GetAP();
                if (ap >= character.GetAPToFire())
                {
                    // See if we can hit anyone
                    PopulationManager.s_ComparePointGrid = character.GetGridPosition();

                    character.GenerateValidTargetList(m_ValidTargets);
                    m_Targets.Sort(PopulationManager.CompareCharacterDistanceGrid);
                    m_ValidTargets.Sort(PopulationManager.CompareCharacterDistanceGrid);
                    foreach (TargetableObject target in m_ValidTargets)
                    {
                        if (target.IsTargetable())
                        {
                            // An activated character may fire at a valid target even when it
                            // cannot spot it.
                            if (character.CanSpot(target.GetGridPosition()) || character.m_AiActivated == true)
                            {
                                m_CurrentCharacter = character;
                                m_CurrentTarget = target;
                                m_State = State.PauseOnCharacterFire;
                                m_StateStartTime = Time.GetTime();
                                return true;
                            }
                        }
                    }

                    // Hmmm we can't hit anyone yet, try moving towards an opposing character
                    foreach (TargetableObject target in m_Targets)
                    {
                        if (target.IsTargetable())
                        {
                            if (character.CanSpot(target.GetGridPosition()) || character.m_AiActivated == true)
                            {
                                m_CurrentCharacter = character;
                                m_CurrentTarget = target;

                                // Find a square closer to the target
                                GridPosition fromPos = m_CurrentCharacter.GetGridPosition();
                                GridPosition toPos = m_CurrentTarget.GetGridPosition();

                                List<GridPosition> fullRoute = AStarGridSearch.GetShortestRoute(fromPos, toPos);
                                if (fullRoute != null)
                                {
                                    // Go To Near The Opponent
                                    int amountToMove = fullRoute.Count / 2;

                                    // Don't Over-Extend
                                    if (amountToMove > character.GetAP())
                                    {
                                        amountToMove = character.GetAP();
                                    }

                                    // We Need To Move
                                    if (amountToMove > 0)
                                    {
                                        // Just examine where they'd be if we moved along the route
                                        GridPosition nextTargetPos = fullRoute[amountToMove];

                                        // Make sure it's a valid route, in other words they can move that far
                                        m_RoutePlanner.Setup(fromPos, m_CurrentCharacter.GetAP());
                                        // The route planner applies the real movement rules. If
                                        // the midpoint is out of reach, this target is dropped and
                                        // the next is tried.
                                        if (m_RoutePlanner.IsValidDestination(nextTargetPos))
                                        {
                                            // Set is as Ai Control >:|
                                            character.m_AiActivated = true;

                                            m_TargetPos = nextTargetPos;
                                            if (m_TargetPos != fromPos)
                                            {
                                                m_State = State.PauseOnCharacterRun;
                                                m_StateStartTime = Time.GetTime();
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool DoNextMovePassive()
    {
        m_CurrentCharacter = null;
        m_CurrentTarget = null;
        m_TargetPos = new GridPosition();
        m_SpecialAttack = false;

        foreach (GridCharacter character in m_AllianceCharacters)
        {
            if (character.IsDead() || character.IsStunned())
            {
                continue;
            }

            // Don't Think Too Much About It
            GridCharacter Paul = PopulationManager.GetCharacter("Paul");
            if (Profile.GetCurrentProfile().m_PlayerCharacter == PlayerCharacter.Lina)
            {
                Paul = PopulationManager.GetCharacter("Lina");
            }

            int ap = character.GetAP();
            // Allies only move when they have full AP, so each ally moves at most once per turn.
            if (ap >= character.GetMaxActionPoints())
            {
                m_CurrentCharacter = character;

                GridPosition fromPos = m_CurrentCharacter.GetGridPosition();
                GridPosition toPos = Paul.GetGridPosition();

                List<GridPosition> fullRoute = AStarGridSearch.GetShortestRoute(fromPos, toPos);
                if (fullRoute != null)
                {
                    // Follow Close Behind
                    int amountToMove = fullRoute.Count - 2;

                    // Don't Over-Extend
                    if (amountToMove > character.GetAP())
                    {
                        amountToMove = character.GetAP();
                    }

                    if (amountToMove > 0)
                    {
                        // Just examine where they'd be if we moved along the route
                        GridPosition nextTargetPos = fullRoute[amountToMove];

                        m_RoutePlanner.Setup(fromPos, m_CurrentCharacter.GetAP());
                        if (m_RoutePlanner.IsValidDestination(nextTargetPos))
                        {
                            // Set is as Ai Control >:|
                            character.m_AiActivated = true;

                            m_TargetPos = nextTargetPos;
                            if (m_TargetPos != fromPos)
                            {
                                m_State = State.PauseOnCharacterRun;
                                m_StateStartTime = Time.GetTime();
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public void Update()
    {
    }

    /// <summary>
    /// Checks to see if the last requested move has finished
    /// This will return true when there are no moves left.
    /// </summary>
    /// <returns></returns>
    public bool HasMoveFinished()
    {
        float time = Time.GetTime();

        bool currentCharDone = false;
        bool targetCharDone = false;

        // A vehicle target is not a GridCharacter, so targetChar is null and it counts as done at
        // once.
        GridCharacter targetChar = m_CurrentTarget as GridCharacter;

        if (m_CurrentCharacter == null || m_CurrentCharacter.IsIdle() || m_CurrentCharacter.IsDead())
        {
            currentCharDone = true;
        }

        if (targetChar == null || targetChar.IsIdle() || targetChar.IsDead())
        {
            targetCharDone = true;
        }

        switch (m_State)
        {
            case State.PauseOnCharacterFire:
                CameraManager.s_GridCamera.SetOverrideFocusPos(m_CurrentCharacter.GetGridPosition(), false);

                if (time > m_StateStartTime + s_PauseOnCharacterTime)
                {
                    // Assign The Camera Targets
                    GuiManager.GetCombatInfoComponent().Clear();
                    GuiManager.GetCombatInfoComponent().Show(m_CurrentCharacter, m_CurrentTarget);

                    CameraManager.s_CombatCamera.SetTargets(m_CurrentCharacter, m_CurrentTarget);

                    // Do The Zoom In
                    CameraManager.s_CombatCamera.StartZoom();

                    // Now Wait On The Camera To Get Back To Where It Was Before.
                    m_State = State.WaitingForCamera;
                    m_StateStartTime = Time.GetTime();
                }
                break;

            case State.PauseOnCharacterRun:
                CameraManager.s_GridCamera.SetOverrideFocusPos(m_CurrentCharacter.GetGridPosition(), false);

                if (time > m_StateStartTime + s_PauseOnCharacterTime)
                {
                    // Follow The Path
                    m_CurrentCharacter.RunTo(m_RoutePlanner.GetShortcutRoute(m_TargetPos), m_RoutePlanner.FindGridPositionInRoute(m_TargetPos).mShortestDistance);

                    m_State = State.FollowCharacter;
                    m_StateStartTime = Time.GetTime();
                }
                break;

            case State.FollowCharacter:
                // Stick close to the last character
                if (currentCharDone)
                {
                    // End When He's Done Moving
                    CameraManager.s_GridCamera.ClearOverrideFocusPos();
                    return true;
                }
                else
                {
                    // Follow The Guy
                    CameraManager.s_GridCamera.SetOverrideFocusPos(m_CurrentCharacter.GetGridPosition(), false);
                }
                break;

            case State.WaitingForCamera:
                // Wait till the combat camera has finished zooming
                if (CameraManager.s_CombatCamera.HasFinishedZoom())
                {
                    // Camera Has Zoomed, Start The Animation
                    if (m_SpecialAttack)
                    {
                        m_CurrentCharacter.DoSpecialAttack(m_CurrentTarget);
                    }
                    else
                    {
                        m_CurrentCharacter.Shoot(m_CurrentTarget);
                    }

                    // Wait For The Animation To Finish
                    m_State = State.WaitingForAnimation;
                    // The local time read at the start of the call is reused here, so it may lag
                    // the real time by one call.
                    m_StateStartTime = time;
                }
                break;

            case State.WaitingForAnimation:
                // Animation's Over, Clean Up
                if (currentCharDone)
                {
                    // Ends only once both the shooter and a character target are idle or dead, so
                    // their hit reactions finish before the grid camera takes over.
                    if (targetCharDone)
                    {
                        GuiManager.GetCombatInfoComponent().Hide();

                        CameraManager.s_GridCamera.ClearOverrideFocusPos();

                        // Transition Back To The Grid Camera Exactly Where We Left Off.
                        CameraManager.s_GridCamera.SetOrientation(CameraManager.s_CombatCamera.GetOrientation());
                        CameraManager.s_GridCamera.SetPosition(CameraManager.s_CombatCamera.GetPosition());
                        CameraManager.SetCurrentCamera(CameraManager.s_GridCamera);
                        
                        return true;
                    }
                }

                break;
        }

        return false;
    }

    public void GetFocusPositions(List<GridPosition> positions)
    {
        if (m_CurrentCharacter != null)
        {
            positions.Add(m_CurrentCharacter.GetGridPosition());
        }

        if (m_CurrentTarget != null)
        {
            positions.Add(m_CurrentTarget.GetGridPosition());
        }
    }
}
