/*
 * Describes one character placed on a grid level: its name, data name, starting rotation, grid
 * position, alliance, spawn wave and flags, held in public fields.
 */
using System;

using Microsoft.Xna.Framework;

//*****************************************************************************

[Serializable]
public class GridCharacterDef
{
    public string mName;
    public string mDataName;
    public int mStartingRotation;
    public GridPosition mPosition;
    public Alliance mAlliance;
    public bool mIndestructible;
    public bool mNeverActivates;
    public int mSpawnWave;
    /// <summary>
    /// Neither constructor sets mDead, so it starts false.
    /// </summary>
    public bool mDead;

    //*****************************************************************************

    public GridCharacterDef()
    {

    }

    //*****************************************************************************

    public GridCharacterDef(string lName, string lDataName, int lStartingRotation, GridPosition lPos, Alliance lAlliance, bool indestructible, bool never_activates, int spawn_wave)
    {
        mName = lName;
        mDataName = lDataName;
        mStartingRotation = lStartingRotation;
        mPosition = lPos;
        mAlliance = lAlliance;
        mIndestructible = indestructible;
        mNeverActivates = never_activates;
        mSpawnWave = spawn_wave;
    }

    //*****************************************************************************

    public void ChangeType(CharacterType lNewType)
    {
        // Only the data name changes; name, position, alliance and flags stay as they were.
        mDataName = lNewType.TypeName;
    }
}
