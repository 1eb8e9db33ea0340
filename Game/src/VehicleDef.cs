/*
 * Holds the data describing one vehicle placement: names, grid position, rotation, alliance and
 * whether it can be destroyed; both constructors only store values, and the default one leaves
 * every field at its default.
 */
using Microsoft.Xna.Framework;

public class VehicleDef
{
    public string mName;
    public string mDataName;
    public int mRotation;
    public GridPosition mPosition;
    public Alliance mAlliance;
    public bool mIsDestructible;

    public VehicleDef()
    {
    }

    public VehicleDef(string lName, string lDataName, GridPosition lPos, int lRotation, Alliance alliance, bool is_destructible)
    {
        mName = lName;
        mDataName = lDataName;
        mPosition = lPos;
        mRotation = lRotation;
        mAlliance = alliance;
        mIsDestructible = is_destructible;
    }

    public void ChangeType(CoverType lNewType)
    {
        mDataName = lNewType.TypeName;
    }
}
