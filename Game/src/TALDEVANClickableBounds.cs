/*
 * An axis-aligned rectangle given by its top-left corner and size, which answers whether a point
 * lies strictly inside it.
 */
using Microsoft.Xna.Framework;

public class TALDEVANClickableBounds
{
	public Vector2		m_TopLeft;
	public Vector2		m_Size;

	public TALDEVANClickableBounds()
	{
		m_TopLeft = Vector2.Zero;
		m_Size = Vector2.Zero;
	}
	public TALDEVANClickableBounds( Vector2 top_left, Vector2 size )
	{
		m_TopLeft = top_left;
		m_Size = size;
	}

	public void Clear()
	{
		m_TopLeft = Vector2.Zero;
		m_Size = Vector2.Zero;
	}

	public bool Contains( Vector2 pos )
	{
		Vector2 bottomright = m_TopLeft + m_Size;
		// The tests are strict, so edges count as outside: with top-left (10, 10) and size (20,
		// 20), (10, 15) is outside and (11, 15) is inside.
		if( pos.X > m_TopLeft.X &&
			pos.X < bottomright.X &&
			pos.Y > m_TopLeft.Y &&
			pos.Y < bottomright.Y )
		{
			return true;
		}
		return false;
	}
}
