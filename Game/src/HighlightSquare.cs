/*
 * Marks one grid square with a flat coloured square drawn in world space, and reports what
 * occupies it. The grid position is turned into a world position through Grid only when drawing or
 * when asked. Target lookup checks vehicles first, then characters, then no-go square objects.
 * Update and Draw are virtual so subclasses can override them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class HighlightSquare
{
    protected GridPosition m_GridPosition;
	protected Color m_Colour;

    public HighlightSquare(Color colour)
    {
        m_Colour = colour;
        // Starts at a fixed grid position until SetGridPosition moves it.
        m_GridPosition = new GridPosition(25, 25);
    }

    public void SetGridPosition(GridPosition grid_position)
    {
        m_GridPosition = grid_position;
    }

    public GridPosition GetGridPosition() 
    { 
        return m_GridPosition; 
    }

    public Vector3 GetWorldPosition() 
    { 
        return Grid.GetWorldPosition(m_GridPosition); 
    }

    public GridCharacter GetHighlightedCharacter()
    {
        return PopulationManager.GetCharacter(m_GridPosition);
    }

    public TargetableObject GetHighlightedTarget()
    {
        Vehicle vehicle = VehicleManager.GetVehicleAtPosition(m_GridPosition);
        if (vehicle != null)
        {
            return vehicle;
        }

        GridCharacter character = PopulationManager.GetCharacter(m_GridPosition);
        if (character != null)
        {
            return character;
        }

        TargetableObject ret_object = null;
        // IsNoGoSquare fills ret_object through ref. The object is returned only when the call
        // reports a no-go square and has set a non-null object.
        if (Grid.IsNoGoSquare(m_GridPosition, ref ret_object))
        {
            if (ret_object != null)
            {
                return ret_object;
            }
        }

        return null;
    }

    public virtual void Update() { }
    
    public virtual void Draw(float height)
    {
	    Vector3 pos = Grid.GetWorldPosition(m_GridPosition);

        // This is half the side length: corners at plus or minus 0.5 from the centre give a quad
        // one world unit across, lifted by height on Y.
        float SQUARESIZE = 0.5f;

	    Primitives.AddQuad(pos + new Vector3(-SQUARESIZE, height, -SQUARESIZE),
			    pos + new Vector3(-SQUARESIZE, height, SQUARESIZE),
			    pos + new Vector3(SQUARESIZE, height, -SQUARESIZE),
			    pos + new Vector3(SQUARESIZE, height, SQUARESIZE),
			    m_Colour);
    }
}
