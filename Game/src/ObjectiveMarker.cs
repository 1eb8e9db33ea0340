/*
 * Shows a marker mesh over a grid square that spins and pulses in size over time. Initialise loads
 * the mesh and SetPosition picks the square. Update rebuilds the transform from the current time
 * each frame, and then DrawOpaque and DrawShadow render it. Deinitialise unloads the mesh and
 * clears the reference.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class ObjectiveMarker
{
	private const float OBJECTIVE_MARKER_HEIGHT = 0.5F;
    private const float ROTATION_SPEED = 1.0F;
    private const float SCALE_SPEED = 3.0F;
    private const float SCALE_AMOUNT = 0.2f;

	private Mesh m_MarkerMesh;
    private GridPosition m_GridPosition;

	public ObjectiveMarker( float scale )
	{
        m_MarkerMesh = new Mesh( scale );
	}

    public void SetPosition( GridPosition pos )
    {
        m_GridPosition = pos;
    }

    public GridPosition GetGridPosition()
    {
        return m_GridPosition;
    }

	public void Initialise( ContentManager content )
	{
		m_MarkerMesh.Load( content, "Markers\\objective_lod1" );
	}

	public void Deinitialise()
	{
        if ( m_MarkerMesh != null )
        {
            m_MarkerMesh.Unload();
            m_MarkerMesh = null;
        }
	}

	public void Update()
	{
        // The scale swings between 0.8 and 1.2: the sine of time times 3 ranges from -1 to 1, is
        // multiplied by 0.2, and then 1 is added.
        Matrix lTransform = Matrix.CreateScale( 1.0f + (float)Math.Sin( Time.GetTime() * SCALE_SPEED ) * SCALE_AMOUNT );
        lTransform *= Matrix.CreateRotationY( Time.GetTime() * ROTATION_SPEED );

        Vector3 lPosition = Grid.GetWorldPosition( m_GridPosition );
        // The height is fixed at 0.5 whatever Y the grid returns, so the marker floats at one
        // level.
        lPosition.Y = OBJECTIVE_MARKER_HEIGHT;
        // The translation is written last into the combined matrix, so scaling and spinning happen
        // about the marker's own origin.
        lTransform.Translation = lPosition;
        
        m_MarkerMesh.SetTransform( lTransform );

		m_MarkerMesh.Update();
	}

    public void DrawOpaque()
    {
        m_MarkerMesh.DrawOpaque();
    }

    public void DrawShadow()
    {
        m_MarkerMesh.DrawShadow();
    }
}
