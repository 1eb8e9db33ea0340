/*
 * Models the level floor as a static 50 by 50 grid of unit squares centred on the world origin,
 * marks squares as cover or no-go, and answers walking, line-of-sight and cover queries along
 * lines traced square by square. Init allocates the array and Clear fills it, and both must run
 * before any other call, because every other method reads the squares directly. AddCoverSquare and
 * AddNoGoSquare then set square types. SetNavigableSquares flood-fills from a start square to set
 * the cursor-navigable flags and the navigable bounds. GetBresenhamLine feeds the line queries,
 * and Draw renders the grid and, optionally, the no-go squares.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class Grid
{
	public const float GRID_SPACING = 1;
	public const int GRID_WIDTH = 50;
	public const int GRID_DEPTH = 50;

	private static DebugInt s_DrawGrid = new DebugInt("Grid/DrawGrid", 0, 0, 1, 1);
	private static DebugInt s_DrawNoGo = new DebugInt("Grid/DrawNoGo", 0, 0, 1, 1);

	public const float LINE_THICKNESS = 0.03f;

	/// <summary>
	/// The grid spans -25 to 25 on X and Z, so its centre square corners meet at the origin.
	/// </summary>
	const float GRID_START_X = -GRID_WIDTH / 2.0f;
	const float GRID_END_X = GRID_WIDTH / 2.0f;
	const float GRID_START_Z = -GRID_DEPTH / 2.0f;
	const float GRID_END_Z = GRID_DEPTH / 2.0f;

	enum SquareType
	{
		Empty,
		Cover,
		NoGoLowCover,			// Nogo is due to this cover, but my position is protected
		NoGoFullCover,			// Nogo is due to this cover, my position is NOT protected
	}

	/// <summary>
	/// The four orthogonal offsets used by the flood fill: -I, +J, +I, -J.
	/// </summary>
	public static GridPosition[] NEIGHBOURS = { new GridPosition(-1, 0),
												new GridPosition(0, 1),
												new GridPosition(1, 0),
												new GridPosition(0, -1) };
																						   
	/// <summary>
	/// One cell's state; m_DueTo is the cover that set m_Type, or null while the cell is Empty.
	/// </summary>
	class GridSquare
	{
		public SquareType					m_Type;
		public TargetableObject				m_DueTo;
		public bool							m_CursorNavigable;     // this is cached and should be updated when strombos start range or level start (when player is out of cover)

		public GridSquare()
		{
			m_Type = SquareType.Empty;
			m_DueTo = null;
			m_CursorNavigable = false;
		}
	};
	private static GridSquare[,] s_GridSquareArray = null;
	
	/// <summary>
	/// Stays null until SetNavigableSquares finds at least one navigable square; Clear resets it.
	/// </summary>
	private static System.Nullable<BoundingBox> s_NavigableAreaBounds = null;

	public static void Init()
	{
		s_GridSquareArray = new GridSquare[GRID_WIDTH, GRID_DEPTH];
	}

	/// <summary>
	/// Replaces every square, so all cover, no-go and navigable marks are lost; cover must be
	/// re-added afterwards.
	/// </summary>
	public static void Clear()
	{
		for(int I = 0;I < GRID_WIDTH;++I)
		{
			for(int J = 0;J < GRID_DEPTH;++J)
			{
				s_GridSquareArray[I, J] = new GridSquare();
			}
		}
		s_NavigableAreaBounds = null;
	}

	public static Plane GetPlane()
	{
		return new Plane(Vector3.Up, 0);
	}
	public static System.Nullable<BoundingBox> GetNavigableAreaBounds()
	{
		return s_NavigableAreaBounds;
	}

	/// <summary>
	/// start_pos is indexed without a grid check, so it must lie on the grid. The fill only ever
	/// sets flags, so calls add to earlier results until Clear runs.
	/// </summary>
	public static void SetNavigableSquares(GridPosition start_pos)
	{
		List<GridPosition> bfs = new List<GridPosition>();
		bfs.Add(start_pos);

		while( bfs.Count > 0 )
		{
			// Taking the last entry makes this a stack, so the fill goes depth first. A square can
			// be pushed twice before it is popped, which only marks it again.
			GridPosition next = bfs[bfs.Count-1];
			bfs.RemoveAt(bfs.Count-1);

			s_GridSquareArray[next.m_I, next.m_J].m_CursorNavigable = true;

			for(int i = 0; i < 4; ++i)
			{
				GridPosition to_check = next + NEIGHBOURS[i];
				if( IsOnGrid( to_check ) )
				{
					GridSquare square = s_GridSquareArray[to_check.m_I, to_check.m_J];
					if( !square.m_CursorNavigable )
					{
						switch(square.m_Type)
						{
						case SquareType.Empty:
						case SquareType.Cover:
							bfs.Add(to_check);
							break;

						// No-go squares are crossed only when their owner is a Cover with an
						// alliance other than None; a no-go square with no owning Cover, or with
						// alliance None, stops the fill.
						case SquareType.NoGoLowCover:
						case SquareType.NoGoFullCover:
							Cover cov = square.m_DueTo as Cover;
							if( cov != null && cov.GetAlliance() != Alliance.None )
							{
								bfs.Add(to_check);
							}
							break;
						}
					}
				}
			}
		}

		// fill in the gaps on the rows
		s_NavigableAreaBounds = null;
		// For each column I, marks every square between the lowest and highest navigable J, and
		// grows the bounds by a flat box between those two square centres.
		for(int I = 0; I < GRID_WIDTH; ++I)
		{
			int start_j = -1; int end_j = -1;
			for(int J = 0; J < GRID_DEPTH; ++J)
			{
				GridSquare square = s_GridSquareArray[I,J];
				if(square.m_CursorNavigable)
				{
					if( J < start_j || start_j == -1)
					{
						start_j = J;
					}
					if( J > end_j || end_j == -1 )
					{
						end_j = J;
					}
				}
			}

			if( start_j != -1 && end_j != -1 )
			{
				for(int J = start_j; J <= end_j; ++J)
				{
					s_GridSquareArray[I,J].m_CursorNavigable = true;
				}
			}

			if(start_j != -1 && end_j != -1)
			{
				// The box runs between square centres, so for a column with J from 0 to 2 at I = 0
				// it spans Z from -24.5 to -22.5 at X = -24.5.
				BoundingBox local_bounds = new BoundingBox( GetWorldPosition(new GridPosition(I, start_j)), GetWorldPosition(new GridPosition(I, end_j)) );
				if( s_NavigableAreaBounds != null )
				{
					s_NavigableAreaBounds = (System.Nullable<BoundingBox>) (BoundingBox.CreateMerged( s_NavigableAreaBounds.GetValueOrDefault(), local_bounds ));
				}
				else
				{
					s_NavigableAreaBounds = (System.Nullable<BoundingBox>)local_bounds;
				}
			}
		}
	}

	/// <summary>
	/// Only an Empty square is claimed, so the first cover added to a square keeps it.
	/// </summary>
	public static void AddCoverSquare( GridPosition grid_position, Cover cover )
	{
		if( IsOnGrid(grid_position) )
		{
			GridSquare square = s_GridSquareArray[grid_position.m_I, grid_position.m_J];
			if(square.m_Type == SquareType.Empty)
			{
				square.m_Type = SquareType.Cover;
				square.m_DueTo = cover;
			}
		}
	}

	/// <summary>
	/// A no-go mark overrides Empty or Cover but never an earlier no-go mark. Shielding types other
	/// than Full and Low_Cover leave the square unchanged.
	/// </summary>
	public static void AddNoGoSquare( GridPosition grid_position, CoverShieldingType shielding_type, Cover cover )
	{
		if( IsOnGrid( grid_position ) )
		{
			GridSquare square = s_GridSquareArray[grid_position.m_I, grid_position.m_J];
			if(square.m_Type == SquareType.Empty || square.m_Type == SquareType.Cover)
			{
				if( shielding_type == CoverShieldingType.Full )
				{
					square.m_Type = SquareType.NoGoFullCover;
					square.m_DueTo = cover;
				}
				else if( shielding_type == CoverShieldingType.Low_Cover )
				{
					square.m_Type = SquareType.NoGoLowCover;
					square.m_DueTo = cover;
				}
			}
		}
	}

	/// <summary>
	/// Returns the square's centre at height 0; for example (0, 0) gives X = -25 + 0 + 0.5 = -24.5
	/// and (49, 49) gives 24.5.
	/// </summary>
	public static Vector3 GetWorldPosition(GridPosition grid_position)
	{
		return new Vector3(GRID_START_X + grid_position.m_I * GRID_SPACING + GRID_SPACING / 2.0f, 0, GRID_START_Z + grid_position.m_J * GRID_SPACING + GRID_SPACING / 2.0f);
	}

	public static GridPosition GetGridPosition(Vector3 world_position)
	{
		// Rounded down, so points just left of or below the grid edge, such as X = -25.5, map to
		// index -1 and are off the grid.
		int I = (int) Math.Floor( ( world_position.X - GRID_START_X ) / GRID_SPACING );
		int J = (int) Math.Floor( ( world_position.Z - GRID_START_Z ) / GRID_SPACING );

		return new GridPosition( I, J );
	}

	/// <summary>
	/// Gives Min (-25, 0, -25) and Max (25, 0, 25).
	/// </summary>
	public static BoundingBox GetGridExtents()
	{
		BoundingBox grid_bounds = new BoundingBox();
		grid_bounds.Min = new Vector3( GRID_START_X, 0, GRID_START_Z );
		grid_bounds.Max = grid_bounds.Min + new Vector3( GRID_WIDTH, 0, GRID_DEPTH );
		return grid_bounds;
	}

	public static void Draw()
	{
		// Survival mode always shows the grid, whatever the profile or debug setting.
		bool draw_grid = Profile.GetCurrentProfile().m_DrawGrid || ((int)s_DrawGrid) > 0 || GameModeManager.GetCurrentMode().IsSurvivalMode();
		if( draw_grid )
		{
			Color line_color = Color.Green;

			if( GameModeManager.GetCurrentMode().IsSurvivalMode() )
			{
				// survival - retro grid effect

				// draw the columns
				float x = GRID_START_X;
				// The loop runs GRID_WIDTH + 1 times so that both outer edges get a line. Each
				// line's alpha follows a sine of time with a phase offset of 0.3 per index, so the
				// brightness travels across the grid.
				for(int I = 0; I <= GRID_WIDTH; ++I)
				{
					line_color.A = (byte)(128.0 + 128.0 * Math.Sin(Time.GetTime() * 1.8f + 0.3f*I));
					Primitives.AddSoftLineHorizontal( new Vector3(x, 0.005f,GRID_START_Z), new Vector3(x, 0.005f,GRID_END_Z), LINE_THICKNESS, line_color, false );
					x = x + GRID_SPACING;
				}

				// draw the rows
				float z = GRID_START_Z;
				for(int J = 0; J <= GRID_DEPTH; ++J)
				{
					line_color.A = (byte)(128.0 + 128.0 * Math.Sin(Time.GetTime() * 1.911f + 0.3f*J + 1.0f));
					// Rows sit at 0.006, just above the columns at 0.005.
					Primitives.AddSoftLineHorizontal( new Vector3(GRID_START_X, 0.006f,z), new Vector3(GRID_END_X, 0.006f, z), LINE_THICKNESS, line_color, false );
					z = z + GRID_SPACING;
				}

			}
			else
			{


				// draw the columns
				float x = GRID_START_X;
				for(int I = 0; I <= GRID_WIDTH; ++I)
				{
					Primitives.AddSoftLineHorizontal( new Vector3(x, 0.005f,GRID_START_Z), new Vector3(x, 0.005f,GRID_END_Z), LINE_THICKNESS, line_color, false );
					x = x + GRID_SPACING;
				}
 
				// draw the rows
				float z = GRID_START_Z;
				for(int J = 0; J <= GRID_DEPTH; ++J)
				{
					Primitives.AddSoftLineHorizontal( new Vector3(GRID_START_X, 0.006f,z), new Vector3(GRID_END_X, 0.006f, z), LINE_THICKNESS, line_color, false );
					z = z + GRID_SPACING;
				}
			}
		}

		// Draw no-go zones
		if( ((int)s_DrawNoGo) > 0 )
		{
			HighlightSquare highlight = new HighlightSquare(Color.Gray);
			for(int I = 0; I < GRID_WIDTH; ++I)
			{
				for(int J = 0; J < GRID_DEPTH; ++J)
				{
					if(IsNoGoSquare(new GridPosition(I, J)) )
					{
						highlight.SetGridPosition(new GridPosition(I, J));
						highlight.Draw(0.001f);
					}
				}
			}
		}
	}

	public static bool IsCoverSquare(GridPosition pos)
	{
		if(IsOnGrid(pos))
		{
			GridSquare grid_square = s_GridSquareArray[pos.m_I, pos.m_J];
			if( grid_square.m_Type == SquareType.Cover )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Only no-go squares report shielding, so a plain Cover square returns None. pos is indexed
	/// without a grid check and must be on the grid.
	/// </summary>
	public static CoverShieldingType GetShieldingForSquare(GridPosition pos)
	{
		GridSquare grid_square = s_GridSquareArray[pos.m_I, pos.m_J];
		switch(grid_square.m_Type)
		{
		case SquareType.NoGoFullCover:
			return CoverShieldingType.Full;
		case SquareType.NoGoLowCover:
			return CoverShieldingType.Low_Cover;
		}

		return CoverShieldingType.None;
	}
	public static bool IsNoGoSquare(GridPosition pos)
	{
		if (IsOnGrid(pos))
		{
			GridSquare grid_square = s_GridSquareArray[pos.m_I, pos.m_J];
			if(grid_square.m_Type == SquareType.NoGoLowCover || grid_square.m_Type == SquareType.NoGoFullCover)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// due_to is written only when the result is true; otherwise it keeps the caller's value.
	/// </summary>
	public static bool IsNoGoSquare(GridPosition pos, ref TargetableObject due_to)
	{
		if (IsOnGrid(pos))
		{
			GridSquare grid_square = s_GridSquareArray[pos.m_I, pos.m_J];
			if(grid_square.m_Type == SquareType.NoGoLowCover || grid_square.m_Type == SquareType.NoGoFullCover)
			{
				due_to = grid_square.m_DueTo;

				return true;
			}
		}
		return false;
	}

	public static bool IsOnGrid(GridPosition pos)
	{
		if( pos.m_I < 0 || pos.m_I >= GRID_WIDTH || pos.m_J < 0 || pos.m_J >= GRID_DEPTH )
		{
			return false;
		}
		return true;
	}
    public static bool IsOnGrid(Vector3 pos)
    {
        return IsOnGrid(GetGridPosition(pos));
    }

	public static bool IsCursorNavigable(GridPosition pos)
	{
		return IsOnGrid(pos) && s_GridSquareArray[pos.m_I,pos.m_J].m_CursorNavigable;
	}

	/// <summary>
	/// Cover squares count as free, since only no-go squares are excluded.
	/// </summary>
	public static bool IsFreeSquare(GridPosition pos)
	{
		if(IsOnGrid(pos) && !IsNoGoSquare(pos) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Start and end are skipped only for the character check, so a no-go square or vehicle at
	/// either end still blocks the line.
	/// </summary>
	public static bool GetWalkableLine( GridPosition start, GridPosition end )
	{
		List<GridPosition> line = GetBresenhamLine(start, end);
		foreach( GridPosition point in line )
		{
			// check no level geometry
			if(IsNoGoSquare(point))
			{
				return false;
			}
			// check no characters
			if(point != start && point != end && PopulationManager.GetCharacter(point) != null)
			{
				return false;
			}
			// check no vehicles
			if(VehicleManager.GetVehicleAtPosition(point) != null)
			{
				return false;
			}
		}

		// walkable line - no level or character geometry on it
		return true;
	}

	/// <summary>
	/// Every square on the line is indexed directly, so both ends must be on the grid. A full-cover
	/// square or vehicle belonging to exclude_object does not block, while low cover never blocks.
	/// </summary>
	public static bool GetLineOfSight( GridPosition lStart, GridPosition lEnd, TargetableObject exclude_object = null )
	{
		List<GridPosition> line = GetBresenhamLine(lStart, lEnd);
		foreach( GridPosition point in line )
		{
			GridSquare square = s_GridSquareArray[point.m_I, point.m_J];

			if(square.m_Type == SquareType.NoGoFullCover && square.m_DueTo != exclude_object )
			{
				// los blocked
				return false;
			}

			Vehicle vehicle = VehicleManager.GetVehicleAtPosition(point);
			if(vehicle != null && vehicle != exclude_object)
			{
				return false;
			}
		}

		// clear line of sight - no full cover or vehicle on it
		return true;
	}
	/// <summary>
	/// Only squares on the line whose GridDistance to lEnd is below 1.5 are checked, and only low
	/// cover counts; full cover next to lEnd returns false.
	/// </summary>
	public static bool GetDoesCoverProtect( GridPosition lStart, GridPosition lEnd )
	{
		List<GridPosition> line = GetBresenhamLine(lStart, lEnd);
		foreach( GridPosition point in line )
		{
			if(point.GridDistance(lEnd) < 1.5f)
			{
				CoverShieldingType shield = GetShieldingForSquare(point);
				if(shield == CoverShieldingType.Low_Cover)
				{
					return true;
				}
			}
		}

		return false;
	}


	/// <summary>
	/// Shared buffer, cleared by every call, so a returned list is valid only until the next
	/// GetBresenhamLine call and must be copied if kept.
	/// </summary>
	private static List<GridPosition> s_BresenhamPositionList = new List<GridPosition>(100);
	public static List<GridPosition> GetBresenhamLine(GridPosition lStart, GridPosition lEnd)
	{
		s_BresenhamPositionList.Clear();

		int x1 = lStart.m_I;
		int y1 = lStart.m_J;

		int x2 = lEnd.m_I;
		int y2 = lEnd.m_J;

		// Steps along the longer axis, so every step moves exactly one square on it and the line
		// has no gaps.
		bool bSwapXY = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
		int tmp;

		if (bSwapXY)
		{
			// swap x and y
			tmp = y1;
			y1 = x1;
			x1 = tmp; // swap x and y
			tmp = y2;
			y2 = x2;
			x2 = tmp; // swap x and y
		}

		int dx = x2 - x1;
		int dy = Math.Abs(y2 - y1);
		
		float error = 0;
		// The slope per step. When start equals end, dx is 0, and the loop still adds only the
		// start square before it stops at x == x2.
		float derr = ((float)dy) / ((float)dx);

		derr = Math.Abs(derr);

		int ystep;
		int y = y1;
		
		if (y1 < y2)
		{
			ystep = 1;
		}
		else
		{
			ystep = -1;
		}
		
		int xstep = 1;
		if (x1 > x2)
		{
			xstep = -1;
		}

		bool bCompleted = false;
		int x = x1;

		while( !bCompleted )
		{
			GridPosition pos;
			if (bSwapXY) 
			{
				// y and x are swapped

				pos = new GridPosition(y, x);
			} 
			else 
			{
				// x and y are NOT swapped
				pos = new GridPosition(x, y);
			}

			s_BresenhamPositionList.Add(pos);
			
			error += derr;
		
			// Once the accumulated slope reaches half a square, y moves by one and the error drops
			// by one. For (0,0) to (3,1), derr is 1/3, giving (0,0), (1,0), (2,1) and (3,1).
			if (error >= 0.5f)
			{
				y += ystep;
				error = error - 1.0f;
			}

			// The end square is added before this check, so both ends are always in the list.
			if (x == x2)
			{
				// end of the loop!
				bCompleted = true;
			}
			x += xstep;
		}

		return s_BresenhamPositionList;
	}

	/// <summary>
	/// The constructor is private, so the grid is used only through its static members.
	/// </summary>
	private Grid(ContentManager content_manager)
	{
	}
}
