/*
 * Turns the mouse cursor into a highlighted grid square. Each Update casts a ray from the current
 * camera through the cursor onto the grid plane and stores the hit if it lies on the grid. The
 * query methods read that stored hit to report the square, the character on it, or the first
 * targetable thing on it. Draw outlines the square with pulsing thin and dashed lines. Update
 * should run before the queries and Draw each frame, since all of them rely on
 * m_CurrentlyIntersecting.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class MouseInterface
{
	/// <summary>
	/// The dashed outline sits at 0.006, just above the thin outline at 0.005, so both draw
	/// slightly above the grid plane.
	/// </summary>
	const float HIGHLIGHT_HEIGHT = 0.006f;
	const float HIGHLIGHT_THIN_HEIGHT = 0.005f;
	const float HIGHLIGHT_THIN_THICKNESS = 0.01f;
	const float HIGHLIGHT_THICKNESS = 0.02f;
	const float HIGHLIGHT_DASH_SEPERATION = 0.2f;
	const float HIGHLIGHT_UV_ANIMATION = -2.5f;
	const float HIGHLIGHT_PULSE_SPEED = 3.5f;
	const float HIGHLIGHT_THIN_PULSE_SPEED = 6.95f;
	const float HIGHLIGHT_PULSE_OFFSET = 0.45f;

	public MouseInterface()
	{
		m_CurrentlyIntersecting = false;
	}

	public void Update()
	{
		// Reset every frame so a hit does not persist once the cursor leaves the grid or moves
		// over a GUI component. m_LastIntersection keeps its old value.
		m_CurrentlyIntersecting = false;
		// If the mouse is hovering over a GUI component then ignore it
		if(GuiManager.GetMouseComponent().IsOnScreen() && !GuiManager.IsMouseOverAnyComponent())
		{
			Camera current = CameraManager.GetCurrentCamera();
		
			// Unprojecting the cursor at depth 0.5 gives a world point on the cursor's line of
			// sight. The ray runs from the camera position through that point.
			Vector3 nearPoint = new Vector3(GuiManager.GetMouseComponent().GetPositionUnscaled(),0.5f);
			Vector3 farPoint = GraphicsManager.GetDevice().Viewport.Unproject(nearPoint, current.GetProjection(), current.GetView(), Matrix.Identity);
			Vector3 direction = Vector3.Normalize(farPoint - current.GetTransform().Translation);

			Ray ray = new Ray(current.GetTransform().Translation, direction);
	        Plane plane = Grid.GetPlane();
	
	        // Null when the ray never reaches the plane, for example when it is parallel to the
	        // plane or points away from it.
	        float? distance = ray.Intersects(plane);
	        if (distance != null)
	        {
	            // Return the point where the ray intersects the plane
				Vector3 intersection = current.GetTransform().Translation + direction * (float)distance;

				// Hits that fall outside the grid are ignored, so only real squares are
				// highlighted.
				if(Grid.IsOnGrid(intersection))
				{
					m_CurrentlyIntersecting = true;
					m_LastIntersection = intersection;
				}
			}
        }
    }

	public bool IsSquareHighlighted()
	{
		return m_CurrentlyIntersecting;
	}
		
	public bool WasSquareSelected()
	{
		if(GuiManager.GetMouseComponent().WasLeftButtonJustClicked())
		{
			if(m_CurrentlyIntersecting)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Reads the last stored hit, which is kept after the cursor leaves the grid, so check
	/// IsSquareHighlighted first to get the current square.
	/// </summary>
	public GridPosition GetSelectedSquare()
	{
		return Grid.GetGridPosition(m_LastIntersection);
	}

	public GridCharacter GetHighlightedCharacter()
	{
		if(m_CurrentlyIntersecting)
		{
			// See if there is a character on this square
			GridPosition selected = Grid.GetGridPosition(m_LastIntersection);

			return PopulationManager.GetCharacter(selected);
		}

		return null;
	}

	/// <summary>
	/// Checks the square in priority order: a vehicle, then a character, then a destructible object
	/// on a no-go square. Returns null if none of these is found or if no square is highlighted.
	/// </summary>
	public TargetableObject GetHighlightedTarget()
	{
		if(m_CurrentlyIntersecting)
		{
			// See if there is a vehicle on this square
			GridPosition selected = Grid.GetGridPosition(m_LastIntersection);

			Vehicle veh = VehicleManager.GetVehicleAtPosition(selected);
			if(veh != null)
			{
				return veh;
			}
			
			// See if there is a character on this square
			GridCharacter character = PopulationManager.GetCharacter(selected);
			if(character != null)
			{
				return character;
			}

			// See if its a nogo square with a destructible object on it
			TargetableObject targetable = null; 
			// IsNoGoSquare fills the ref argument. The null check also rejects no-go squares that
			// hand back no object.
			if(Grid.IsNoGoSquare(selected, ref targetable) && targetable != null)
			{
				return targetable;
			}
		}

		return null;		
	}

	public void Draw()
	{
		if(m_CurrentlyIntersecting)
		{
			GridPosition gp = Grid.GetGridPosition(m_LastIntersection);
			Vector3 pos = Grid.GetWorldPosition(gp);
	
			// Squares are treated as one unit wide, so each corner is half a unit from the centre
			// on X and Z.
			float halfSize = 0.5f;
	
			Vector3 topLeftPos = new Vector3(pos.X - halfSize, HIGHLIGHT_THIN_HEIGHT, pos.Z - halfSize);
			Vector3 bottomLeftPos = new Vector3(pos.X - halfSize,HIGHLIGHT_THIN_HEIGHT, pos.Z + halfSize);
			Vector3 bottomRightPos = new Vector3(pos.X + halfSize, HIGHLIGHT_THIN_HEIGHT, pos.Z + halfSize);
			Vector3 topRightPos = new Vector3(pos.X + halfSize, HIGHLIGHT_THIN_HEIGHT, pos.Z - halfSize);
	
			float time = Time.GetTime();
			// Sine plus 1.5 ranges from 0.5 to 2.5, so an alpha of sine/2.5 ranges from 0.2 to
			// 1.0. The phase offset makes alternate edges pulse slightly out of step.
			float sine = (float)Math.Sin(time *HIGHLIGHT_THIN_PULSE_SPEED) + 1.5f;
			float sine2 = (float)Math.Sin(time *HIGHLIGHT_THIN_PULSE_SPEED + HIGHLIGHT_PULSE_OFFSET) + 1.5f;
	
			Color col1 = new Color(HIGHLIGHT_DASH_SEPERATION, HIGHLIGHT_DASH_SEPERATION, 0.8f,sine/2.5f);
			Color col2 = new Color(0.25f,0.15f,0.8f,sine2/2.5f);
			Color col3 = new Color(HIGHLIGHT_DASH_SEPERATION, HIGHLIGHT_DASH_SEPERATION, 0.8f,sine/2.5f);
			Color col4 = new Color(0.15f,0.25f,0.8f,sine2/2.5f);
	
			// Grows with time and is passed to every dashed edge, so all four edges share the same
			// offset.
			float uvAnim = HIGHLIGHT_UV_ANIMATION * time;
	
			Primitives.AddSoftLineHorizontal(topLeftPos, bottomLeftPos,HIGHLIGHT_THIN_THICKNESS,col1,true);
			Primitives.AddSoftLineHorizontal(bottomLeftPos, bottomRightPos,HIGHLIGHT_THIN_THICKNESS,col2,true);
			Primitives.AddSoftLineHorizontal(bottomRightPos, topRightPos,HIGHLIGHT_THIN_THICKNESS,col3,true);
			Primitives.AddSoftLineHorizontal(topRightPos, topLeftPos,HIGHLIGHT_THIN_THICKNESS,col4,true);
	
			// A second, slower pulse for the thicker dashed outline drawn over the thin one.
			sine = (float)Math.Sin(time *HIGHLIGHT_PULSE_SPEED) + 1.5f;
			sine2 = (float)Math.Sin(time *HIGHLIGHT_PULSE_SPEED + HIGHLIGHT_PULSE_OFFSET) + 1.5f;
	
			col1 = new Color(HIGHLIGHT_DASH_SEPERATION, HIGHLIGHT_DASH_SEPERATION, 0.8f,sine/2.5f);
			col2 = new Color(0.25f,0.15f,0.8f,sine2/2.5f);
			col3 = new Color(HIGHLIGHT_DASH_SEPERATION, HIGHLIGHT_DASH_SEPERATION, 0.8f,sine/2.5f);
			col4 = new Color(0.15f,0.25f,0.8f,sine2/2.5f);
	
			topLeftPos.Y = HIGHLIGHT_HEIGHT;
			bottomLeftPos.Y = HIGHLIGHT_HEIGHT;
			bottomRightPos.Y = HIGHLIGHT_HEIGHT;
			topRightPos.Y = HIGHLIGHT_HEIGHT;
	
			Primitives.AddSoftDashedLine(topLeftPos, bottomLeftPos,HIGHLIGHT_THICKNESS, col1,HIGHLIGHT_DASH_SEPERATION,uvAnim);
			Primitives.AddSoftDashedLine(bottomLeftPos, bottomRightPos,HIGHLIGHT_THICKNESS, col2,HIGHLIGHT_DASH_SEPERATION,uvAnim);
			Primitives.AddSoftDashedLine(bottomRightPos, topRightPos,HIGHLIGHT_THICKNESS, col3,HIGHLIGHT_DASH_SEPERATION,uvAnim);
			Primitives.AddSoftDashedLine(topRightPos, topLeftPos,HIGHLIGHT_THICKNESS, col4,HIGHLIGHT_DASH_SEPERATION,uvAnim);
		}
	}

	// Data members
	bool m_CurrentlyIntersecting;
	Vector3 m_LastIntersection;
}
