/*
 * Represents an inclusive rectangle of grid cells, built from two corners or from a mesh's
 * transformed bounds. It tests for overlap with another box, optionally widened by a border.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public struct GridBoundingBox
{
	public GridBoundingBox(GridPosition start, GridPosition end)
	{
		// Corners are sorted per axis, so (5,1) and (2,4) give a start of (2,1) and an end of
		// (5,4).
		m_Start = new GridPosition(Math.Min(start.m_I, end.m_I), Math.Min(start.m_J, end.m_J));
		m_End = new GridPosition(Math.Max(start.m_I, end.m_I), Math.Max(start.m_J, end.m_J));
	}

	// Mesh passed is in the same space as the Grid.
	public GridBoundingBox(Mesh mesh)
	{
		m_Start = new GridPosition();
		m_End = new GridPosition();

		SetFromMesh(mesh);
	}

	public void SetFromMesh(Mesh mesh)
	{
		BoundingBox box = mesh.GetTransformedBoundingBox();
		m_Start = Grid.GetGridPosition(box.Min);
		m_End = Grid.GetGridPosition(box.Max);
	}

	public bool Intersects(GridBoundingBox other)
	{
		return Intersects(other, 0);
	}

	public bool Intersects(GridBoundingBox other, int border)
	{
		// With a border of 1, boxes in adjacent cells also count, such as one ending at I=3 and
		// another starting at I=4.
		if (m_End.m_I < other.m_Start.m_I - border ||
			m_End.m_J < other.m_Start.m_J - border ||
			m_Start.m_I > other.m_End.m_I + border ||
			m_Start.m_J > other.m_End.m_J + border)
		{
			return false;
		}
		return true;
	}

	private GridPosition m_Start;
	private GridPosition m_End;
}
