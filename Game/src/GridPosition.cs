/// <summary>
/// Integer grid coordinate with component-wise addition and subtraction, value equality, and two
/// distance measures: straight-line GridDistance and step-count GridDistanceInt. From (0,0) to
/// (3,4) the first gives 5 and the second 7. The length methods measure the position as a vector
/// from the origin.
/// </summary>
public struct GridPosition
{
    public int m_I;
    public int m_J;

    public GridPosition(int i, int j)
    {
        m_I = i;
        m_J = j;
    }

    /// <summary>
    /// Euclidean distance; the differences are made absolute before squaring, which does not change
    /// the result.
    /// </summary>
    public float GridDistance(GridPosition lOtherPos)
    {
        float I = System.Math.Abs(m_I - lOtherPos.m_I);
        float J = System.Math.Abs(m_J - lOtherPos.m_J);

        float distance = (float)System.Math.Sqrt(I * I + J * J);

        return distance;

    }

    public static GridPosition operator +(GridPosition pos1, GridPosition pos2)
    {
        return new GridPosition { m_I = pos1.m_I + pos2.m_I, m_J = pos1.m_J + pos2.m_J };
    }
    public static GridPosition operator -(GridPosition pos1, GridPosition pos2)
    {
        return new GridPosition { m_I = pos1.m_I - pos2.m_I, m_J = pos1.m_J - pos2.m_J };
    }
    public static bool operator ==(GridPosition pos1, GridPosition pos2)
    {
        if (pos1.m_I == pos2.m_I && pos1.m_J == pos2.m_J)
            return true;
        else
            return false;
    }
    public static bool operator !=(GridPosition pos1, GridPosition pos2)
    {
        return !(pos1 == pos2);
    }
    /// <summary>
    /// Manhattan distance: the sum of the absolute row and column differences, so a diagonal move
    /// counts as two steps.
    /// </summary>
    public int GridDistanceInt(GridPosition lOtherPos)
    {
        int I = System.Math.Abs(m_I - lOtherPos.m_I);
        int J = System.Math.Abs(m_J - lOtherPos.m_J);

        int distance = I + J;

        return distance;
    }

    public bool Equals(GridPosition comparision_position)
    {
        if (m_I == comparision_position.m_I && m_J == comparision_position.m_J)
            return true;

        return false;
    }

    public float GetLengthInUnitsFloat()
    {
        return (float)System.Math.Sqrt(System.Math.Pow(m_I, 2) + System.Math.Pow(m_J, 2));
    }

    public float GetLengthInWorldSpaceFloat()
    {
        float length = GetLengthInUnitsFloat();
        // The scale factor is 1, so the world-space length equals the grid length.
        return length * 1.0f;
    }
}
