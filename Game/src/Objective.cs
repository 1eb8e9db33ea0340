/*
 * Tracks one mission goal and checks each frame whether it has been met by polling the global
 * managers for characters, vehicles and cover. m_Type selects both the completion test in Update
 * and the position that GetTargetGridPosition reports. m_Target names the vehicle, cover or
 * character to look for. Completion is held in a private flag: once it is set, Update stops
 * testing and returns false, so Update returns true only on the call where the goal was met, until
 * Uncomplete clears the flag.
 */
using System.Collections.Generic;

public class Objective
{
    public enum Type
    {
        GetTo,
        DestroyVehicle,
        DestroyCover,
        KillTarget,
        KillAllEnemies,
        Survival,
    }

    public string m_Name;
    /// <summary>
    /// Used only by GetTo, both as the cell to reach and as the position GetTargetGridPosition
    /// reports.
    /// </summary>
    public GridPosition m_Position;
    public Type m_Type;
    /// <summary>
    /// Passed to the manager lookups and compared with definition or character names; GetTo,
    /// KillAllEnemies and Survival ignore it.
    /// </summary>
    public string m_Target;
    /// <summary>
    /// Not assigned by the constructor, so it stays null until a caller sets it.
    /// </summary>
    public string m_CompletionAction;

    private bool m_Completed;

    public Objective()
    {
        m_Name                = "";
        m_Position            = new GridPosition();
        m_Type                = Type.GetTo;
        m_Target              = "";
        m_Completed           = false;
    }

    /// <summary>
    /// Returns null for KillAllEnemies and Survival, and also when the named vehicle, cover or
    /// character is not found, so every type except GetTo can yield no position.
    /// </summary>
    public GridPosition? GetTargetGridPosition()
    {
        switch (m_Type)
        {
            case Type.GetTo             : return m_Position;

            case Type.DestroyVehicle    :
            {
                Vehicle vehicle = VehicleManager.GetVehicle(m_Target);
                if (vehicle != null)
                    return vehicle.GetGridPosition();
            } break;

            case Type.DestroyCover      :
            {
                Cover cover = CoverManager.GetCover(m_Target);
                if (cover != null)
                    return cover.GetGridPosition();
            } break;

            case Type.KillTarget        :
            {
                GridCharacter target = PopulationManager.GetCharacter(m_Target);
                if (target != null)
                    return target.GetGridPosition();
            } break;
        }
        return null;
    }

    public bool Update()
    {
        if (m_Completed == false)
        {
            switch (m_Type)
            {
                case Type.GetTo             : 
                {
                    foreach (GridCharacter character in PopulationManager.GetAllCharacters())
                    {
                        if (character.GetAlliance() == Alliance.Player)
                        {
                            // && binds tighter than ||, so this means standing on the cell, or
                            // having a run target that equals it; the null check guards Value.
                            // Ordering a player character to run to m_Position is therefore enough
                            // to complete the goal before the character arrives.
                            if (character.GetGridPosition() == m_Position || 
                                character.GetRunTarget() != null && character.GetRunTarget().Value == m_Position)
                            {
                                m_Completed = true;
                            }
                        }
                    }
                } break;

                case Type.DestroyVehicle    :
                {
                    int num_vehicles = VehicleManager.GetNumVehicles();
                    for (int index = 0; index < num_vehicles; ++index)
                    {
                        Vehicle vehicle = VehicleManager.GetVehicle(index);

                        // Matches by definition name, so any destroyed vehicle whose definition
                        // carries m_Target completes the goal, even if others with that name
                        // survive.
                        if (vehicle.GetDef().mName.Equals(m_Target) && vehicle.IsDestroyed())
                            m_Completed = true;
                    }
                } break;

                case Type.DestroyCover      :
                {
                    List<Cover> all_cover = CoverManager.GetAllCover();
                    foreach (Cover cover in all_cover)
                    {
                        if (cover.GetDef().mName.Equals(m_Target) && cover.IsDestroyed())
                            m_Completed = true;
                    }
                } break;

                case Type.KillTarget        :
                {
                    foreach (GridCharacter character in PopulationManager.GetAllCharacters())
                    {
                        // Uses IsDeadOrDying, whereas KillAllEnemies counts only IsDead.
                        if (character.m_Name.Equals(m_Target) && character.IsDeadOrDying())
                            m_Completed = true;
                    }
                } break;

                case Type.KillAllEnemies    :
                {
                    int num_enemies_killed = 0;

                    foreach (GridCharacter character in PopulationManager.GetAllCharacters())
                    {
                        if (character.IsDead() && character.GetAlliance() == Alliance.Enemy)
                            ++num_enemies_killed;
                    }

                    // Counts dead enemies in the current population against the total for all
                    // waves; with 12 across all waves, 11 dead leaves it open. If that total is
                    // zero, the first Update completes it.
                    if (num_enemies_killed >= PopulationManager.GetNumEnemiesAllWaves())
                        m_Completed = true;
                } break;

                // All out of enemies
                case Type.Survival:
                {
                    // Starts true, so a population with no enemies completes Survival at once; the
                    // first enemy that is neither dead nor dying clears it and ends the scan.
                    bool all_dead = true;
                    foreach (GridCharacter character in PopulationManager.GetAllCharacters())
                    {
                        if (character.GetAlliance() == Alliance.Enemy &&
                            character.IsDeadOrDying() == false)
                        {
                            all_dead = false;
                            break;
                        }
                    }
                    // Plain assignment is enough because this code only runs while m_Completed is
                    // still false.
                    m_Completed = all_dead;
                } break;
            }
            return m_Completed;
        }
        // Reached on every call after completion, so a completed objective returns false here;
        // IsCompleted reads the stored state.
        return false;
    }

    public bool IsCompleted()
    {
        return m_Completed;
    }

    // This is meant to allow deactivation of an objective that
    // did not complete -- when the player chooses to take the
    // easy way out.
    public void Uncomplete()
    {
        m_Completed = false;
    }
}
