/*
 * Finds every grid square a unit can reach from a start square within a move budget, and builds
 * paths back from those squares. Setup stores the start and budget, clears the old list and calls
 * CreateMovementGrid. That method grows outward one step per move level through four neighbours.
 * For each square reached, it records the step count and the square it came from.
 * IsValidDestination, the overlay in Draw and GetShortcutRoute all read that list, so Setup must
 * run before them. A square is entered only if it is on the grid, not no-go, and free of
 * characters and vehicles.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class RoutePlanner
{
	/// <summary>
	/// One reached square. mShortestDistance is the step count from the start and mPreviousPoint is
	/// the square it was reached from (null at the start), so following mPreviousPoint leads back
	/// to the start. mCoverSquare is looked up once, at construction.
	/// </summary>
	public class RoutePoint
	{
		public GridPosition mPos;
		public int mShortestDistance;
		public RoutePoint mPreviousPoint;
		public bool mCoverSquare;

		public RoutePoint(GridPosition lPos, int lDist, RoutePoint lPrev)
		{
			mPos = lPos;
			mShortestDistance = lDist;
			mPreviousPoint = lPrev;

			mCoverSquare = Grid.IsCoverSquare( mPos );
		}
	};

	GridPosition mStartPoint;
	int mMovePoints;
	List<RoutePoint> mRouteList;

    public RoutePlanner()
	{
        mStartPoint = new GridPosition();
		mMovePoints = 0;
		mRouteList = new List<RoutePoint>();
	}

	/** Calculate all routes */
    public void Setup(GridPosition start_point, int move_points)
    {
        mStartPoint = start_point;
        mMovePoints = move_points;
		mRouteList.Clear();

		CreateMovementGrid();
	}

	/** Return the movement grid */
	public List<RoutePoint> GetRouteList()
	{
		return mRouteList;
	}

	/** Finds a position in the movement grid */
    public RoutePoint FindGridPositionInRoute(GridPosition lPos)
	{
		foreach( RoutePoint lRoutePoint in mRouteList )
		{
			if( lRoutePoint.mPos.Equals( lPos) )
				return lRoutePoint;

		}
		return null;
	}

	/** Function that does an exhaustive search to find all the routes */
	public void CreateMovementGrid()
	{
		List<RoutePoint> lCurrentPoints = new List<RoutePoint>();

        RoutePoint lStartPoint = new RoutePoint(this.mStartPoint, 0, null);

		// The start square is added before any occupancy test, so it is listed even when a unit
		// stands on it.
		mRouteList.Add( lStartPoint );
		lCurrentPoints.Add(lStartPoint);

		// Each pass is one move level. The loop stops when the budget is spent or a pass reached
		// no new squares, so with 0 move points only the start square is listed.
		for (int lMoveLevel = 1; lCurrentPoints.Count > 0 && lMoveLevel <= mMovePoints; lMoveLevel++)
		{
			List<RoutePoint> lNextPoints = new List<RoutePoint>();

			foreach (RoutePoint lCurrentPoint in lCurrentPoints)
			{
				GridPosition lPos = lCurrentPoint.mPos;

				for (int i = 0; i < 4; ++i)
				{
					GridPosition lNewPos = lPos + Grid.NEIGHBOURS[i];

					if( ! Grid.IsNoGoSquare( lNewPos ) &&
                        PopulationManager.GetCharacter( lNewPos ) == null && 
                        VehicleManager.GetVehicleAtPosition( lNewPos ) == null &&
                        Grid.IsOnGrid( lNewPos ) )
					{
						// Searches every square recorded so far, the start included, by linear
						// scan.
						RoutePoint lExistingRoutePoint = FindGridPositionInRoute( lNewPos );
						if ( lExistingRoutePoint != null)
						{
							// a route already exists -> check whether this route has a shorter distance
							if (lMoveLevel < lExistingRoutePoint.mShortestDistance)
							{
								// the route is shorter
								lExistingRoutePoint.mShortestDistance = lMoveLevel;
								lExistingRoutePoint.mPreviousPoint = lCurrentPoint;

								// add position to next points
								lNextPoints.Add(lCurrentPoint);
							}
						}                       
						else
						{
							// new position! add position to route list and to next points
                            RoutePoint lNewRoutePoint = new RoutePoint(lNewPos, lMoveLevel, lCurrentPoint);
							lNextPoints.Add(lNewRoutePoint);
							mRouteList.Add(lNewRoutePoint);
						}
					}
				}
			}
            // The next pass expands from the points gathered in this pass.
            lCurrentPoints = lNextPoints;
		}
	}

	/** Returns whether a grid position is a valid destination (i.e. is it inside the movement range?) */
    public bool IsValidDestination(GridPosition lDest)
	{
		// A destination is valid only if the search reached it, so the start square always counts.
		if (FindGridPositionInRoute(lDest) != null)
			return true;

		return false;
	}

	/** Draw routes */
	public void Draw()
	{
		foreach( RoutePoint route in mRouteList )
		{
			Vector3 lCentreWorldPos = Grid.GetWorldPosition( route.mPos );
			float lExtent = 0.5f;

			Color lColour;

			// Cover squares are drawn dim blue at alpha 128, and open squares green at alpha 92.
			if ( route.mCoverSquare )
			{
				lColour = new Color( 50, 50, 100, 128 );
			}
			else
			{
				lColour = new Color( 0, 255, 0, 92 );
			}

			// Each quad spans 0.5 either side of the centre and is raised 0.004 above the square's
			// Y.
			float lHeight = 0.004f;

            Primitives.AddQuad(lCentreWorldPos + new Vector3(-lExtent, lHeight, -lExtent),
                lCentreWorldPos + new Vector3(-lExtent, lHeight, lExtent),
                lCentreWorldPos + new Vector3(lExtent, lHeight, -lExtent),
                lCentreWorldPos + new Vector3(lExtent, lHeight, lExtent), lColour);
		}
	}
	
	/** Returns a grid route towards a given destination*/
    public List<GridPosition> GetShortcutRoute(GridPosition lTarget)
	{
        // Builds a route from the start toward lTarget, which must be a square in the route list.
        // At each hop it tries the target first and steps back along mPreviousPoint until it finds
        // the current point's direct successor or a point joined to the current one by a walkable
        // straight line. It then adds that point and jumps there. For example, with a clear line
        // from the start to the target, the route is just the start and the target.
        List<GridPosition> lRoute = new List<GridPosition>();
		RoutePoint lCurPos = FindGridPositionInRoute(mStartPoint);
		RoutePoint lTarPos = FindGridPositionInRoute(lTarget);
		RoutePoint lTmpPos = lTarPos;

        lRoute.Add(lCurPos.mPos);
		while(lCurPos != lTarPos){
			while((lTmpPos.mPreviousPoint != lCurPos) && !Grid.GetWalkableLine(lCurPos.mPos,lTmpPos.mPos)){
				lTmpPos = lTmpPos.mPreviousPoint;
			}
            lRoute.Add(lTmpPos.mPos);
			lCurPos = lTmpPos;
			// Resets to the target so that each hop tries the longest shortcut first.
			lTmpPos = lTarPos;
		}
		return lRoute;
	}
};
