using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#region CLASS: GridPositionNode
/// <summary>
/// One search node; G is the path cost from the start and H is the grid distance left to the
/// destination.
/// </summary>
public class GridPositionNode
{
    public GridPosition m_Position;
    public GridPositionNode m_Parent;
    public int m_GScore;
    public int m_HScore;

    //walking
    public GridPositionNode(GridPosition destination, GridPosition position, int movement_cost)
    {
        m_Position = position;
        m_Parent = null;
        m_GScore = movement_cost;
        m_HScore = position.GridDistanceInt(destination);
    }

    public GridPositionNode(GridPosition destination, GridPosition position, GridPositionNode parent, int movement_cost)
    {
        m_Position = position;
        m_Parent = parent;
        // G builds up along the parent chain, so with a step cost of 1 it counts the steps taken
        // from the start.
        m_GScore = parent.m_GScore + movement_cost;
        m_HScore = position.GridDistanceInt(destination);
    }
}

#endregion CLASS: GridPositionNode
#region CLASS: AStarGridSearch
/// <summary>
/// Shared static search state, so only one search can run at a time, and each call reuses and
/// overwrites the returned list.
/// </summary>
public class AStarGridSearch
{
    private static List<GridPosition> s_Route = null;
    private static List<GridPositionNode> s_OpenNodes = null;
    private static List<GridPositionNode> s_ClosedNodes = null;
    private static List<GridPositionNode> s_AdjacentNodes = null;
    private static GridPosition s_Destination = default(GridPosition);

    #region static functions
    public static void Init()
    {
        s_Route = new List<GridPosition>(128);
        s_OpenNodes = new List<GridPositionNode>(128);
        s_ClosedNodes = new List<GridPositionNode>(128);
        s_AdjacentNodes = new List<GridPositionNode>(4);
    }

    /// <summary>
    /// Returns the positions from start to end inclusive, or null when the end is unreachable; Init
    /// must have run first.
    /// </summary>
    public static List<GridPosition> GetShortestRoute(GridPosition start, GridPosition end)
    {
        s_Route.Clear();
        s_OpenNodes.Clear();
        s_ClosedNodes.Clear();
        s_Destination = end;

        //(Step 1) Add the starting square (or node) to the open list.
        GridPositionNode startNode = new GridPositionNode(s_Destination, start, 0);
        s_OpenNodes.Add(startNode);

        //(Step 2) Add all the walkable tiles next to this tile to the open list, calculating F cost and H cost.
        AddAdjacentNodesToOpenList(startNode);

        //(Step 3) Drop the starting tile from the open list. Add it to the closed list.
        s_OpenNodes.Remove(startNode);
        s_ClosedNodes.Add(startNode);

        //(Step 4) Look at the open list and find the tile with the lowest cost and call it the current tile
        // A start that is the end is the whole route.
        GridPositionNode current_node = start.Equals(end) ? startNode : GetCheapestOpenNode();
        while(current_node != null)   //(Step 6) Repeat steps 3-5 until the destination tile is put on the closed list (meaning the route path has been found) or there are no more open tiles, in which case the destination is not reachable. This can happen if it or another tile completely surrounds by blocking tiles.
        {
            // The route is built by walking parents from the end, then reversed so that it starts
            // at the start.
            if( current_node.m_Position.Equals(end) )
            {
                GridPositionNode node = current_node;
                while (node != null)
                {
                    s_Route.Add(node.m_Position);
                    node = node.m_Parent;
                }

                s_Route.Reverse();
                return s_Route;
            }

            s_OpenNodes.Remove(current_node);
            s_ClosedNodes.Add(current_node);
            //(Step 5) Check each tile adjacent to this current tile and add the walkable ones to the open list.
            AddAdjacentNodesToOpenList( current_node );

            current_node = GetCheapestOpenNode();

            // An empty open list ends the search early with null.
            if( current_node == null ) return null;
        }

        //The open list is empty, no route could be found
        return null;
    }

    /// <summary>
    /// Only the four orthogonal neighbours are tried, each at a cost of 1, so there are no diagonal
    /// moves.
    /// </summary>
    static void AddAdjacentNodesToOpenList(GridPositionNode from)
    {
        GridPosition position = from.m_Position;

        GridPosition a = new GridPosition(position.m_I, position.m_J + 1);
        TryAddPositionToOpenList(a, from, 1);
        GridPosition b = new GridPosition(position.m_I + 1, position.m_J);
        TryAddPositionToOpenList(b, from, 1);
        GridPosition c = new GridPosition(position.m_I, position.m_J - 1);
        TryAddPositionToOpenList(c, from, 1);
        GridPosition d = new GridPosition(position.m_I - 1, position.m_J);
        TryAddPositionToOpenList(d, from, 1);
    }

    static bool IsOnClosedList(GridPosition position)
    {
        foreach (GridPositionNode node in s_ClosedNodes)
        {
            if (node.m_Position.Equals(position)) return true;
        }
        return false;
    }

    static void TryAddPositionToOpenList(GridPosition new_position, GridPositionNode parent, int movement_cost)
    {
        if (!Grid.IsFreeSquare(new_position))
            return;

        //if on closed list quit
        if (IsOnClosedList(new_position))
            return;

        //if has a current occupant that is not the destination then quit
        if (PopulationManager.GetCharacter(new_position) != null && !new_position.Equals(s_Destination))
            return;

        GridPositionNode node = new GridPositionNode(s_Destination, new_position, parent, movement_cost);

        //if already in open list, check if new score is better
        //otherwise add it in new scores
        foreach (GridPositionNode node1 in s_OpenNodes)
        {
            if (node1.m_Position.Equals(node.m_Position))
            {
                // Only a cheaper G replaces the existing node's parent; H stays the same because
                // the position is the same.
                if (node.m_GScore < node1.m_GScore)
                {
                    //change it parent to new parent aswell as it's score
                    node1.m_GScore = node.m_GScore;
                    node1.m_Parent = node.m_Parent;
                }
                return;
            }
        }

        s_OpenNodes.Add(node);
    }

    /// <summary>
    /// Linear scan over the open list; ties go to the node that was added first.
    /// </summary>
    static GridPositionNode GetCheapestOpenNode()
    {
        if (s_OpenNodes.Count == 0) return null;

        GridPositionNode best = s_OpenNodes[0];
        int score = s_OpenNodes[0].m_GScore + s_OpenNodes[0].m_HScore;

        for (int i = 1, n = s_OpenNodes.Count; i < n; ++i)
        {
            int node_score = s_OpenNodes[i].m_GScore + s_OpenNodes[i].m_HScore;
            if (node_score < score)
            {
                best = s_OpenNodes[i];
                score = node_score;
            }
        }

        return best;
    }
    #endregion static functions

    private AStarGridSearch()
    {
    }
}
#endregion CLASS: AStarGridSearch
