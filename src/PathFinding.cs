using UnityEngine;
using System.Collections.Generic;

public struct GridNode
{
	public int x;
	public int y;

	public GridNode(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString ()
	{
		return "[" + x + ", " + y + "]";
	}

	/// <summary>
	/// Equality compares only x and y, so the hash mixes only those, which keeps GridNode usable as
	/// a dictionary key.
	/// </summary>
	public override int GetHashCode ()
	{
		int hash = 17;
		hash = hash * 23 + x.GetHashCode();
		hash = hash * 23 + y.GetHashCode();
		return hash;
	}

	public static bool operator ==(GridNode a, GridNode b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(GridNode a, GridNode b)
	{
		return a.x != b.x || a.y != b.y;
	}
}

public class PathFinding : Singleton<PathFinding>
{
	const int MaxIterations = 10000;
	INavGrid grid;

	GridNode start;
	GridNode end;

	List<Node> open;
	List<Node> closed;

	Node current;
	Node currentBest;

	Dictionary<GridNode, Node> openMap;
	Dictionary<GridNode, Node> closedMap;

	public delegate float Heuristic(GridNode node);
	Heuristic OverrideHeuristic;

	public GridNode startNode {
		get { return start; }
	}

	public GridNode endNode {
		get { return end; }
	}

	public int stepsTaken;
	public int nodesProcessed;

	private class Node : System.IComparable<Node>
	{
		public GridNode node;

		public float g;
		public float h;
		public float f;

		public Node parent;

		public Node(GridNode n)
		{
			node = n;

			g = 0.0f;
			h = 0.0f;
			f = 0.0f;

			parent = null;
		}

		public int CompareTo(Node other)
		{
			if (other == null) {
				return -1;
			}
			return this.f.CompareTo(other.f);
		}
	}

	public PathFinding() {
		open = new List<Node>();
		closed = new List<Node>();
		openMap = new Dictionary<GridNode, Node>();
		closedMap = new Dictionary<GridNode, Node>();
	}

    /// <summary>
    /// Uses the INavGrid grid space to find a path from startPos to endPos, placing 
    /// the path in the corresponding world space in the path list. 
    /// </summary>
    /// <param name='navgrid'>Navgrid.</param>
    /// <param name='startPos'>Start position.</param>
    /// <param name='endPos'>End position.</param>
    /// <param name='path'>Path.</param>
    /// <param name='overrideHeuristic'>Override heuristic.</param>
    public bool GeneratePath(INavGrid navgrid, Vector2 startPos, Vector2 endPos, List<Vector2> path, Heuristic overrideHeuristic = null, bool dumpInvalidRoute = false) {

		// Clears state from the previous call, including any earlier override heuristic, because
		// this singleton is reused.
		ResetState ();

		//override the current heuristic function (if one is provided)
		if (overrideHeuristic != null) {
			OverrideHeuristic = overrideHeuristic;
		}

		//setup internal objects using the provided position
		grid = navgrid;
		start = grid.WorldToGrid (startPos);
		end = grid.WorldToGrid (endPos);

		//check if the provided grid positions are accessable through the grid. 
		if (!grid.IsAllowed (start)) {
			// A blocked start or end is moved to a nearby allowed cell; if none is found within
			// the search range, the blocked node itself is kept.
			start = FindClosestAllowedNode (grid, start);
		}
		if (!grid.IsAllowed (end)) {
			end = FindClosestAllowedNode (grid, end);
		}

		//if the start and end are the same terminate early so we don't crash
		if (start == end) {
			path.Add (grid.GridToWorld (start));
			return true;
		}

		//initialise
		int it = MaxIterations;
		nodesProcessed = 0;
		stepsTaken = 0;
		current = new Node(start);
		closed.Add (current);
		closedMap.Add (start, current);
		int currentBestEstimate = int.MaxValue;
		while (it-- > 0) {
			// Tracks the visited node closest to the end by squared straight-line distance, so a
			// failed search can still return a partial route.
			if (dumpInvalidRoute) { //set current best to regular f score
				int deltaX = (this.end.x - this.current.node.x);
				int deltaY = (this.end.y - this.current.node.y);
				int h = deltaX * deltaX + deltaY * deltaY;
				if (h < currentBestEstimate) {
					this.currentBest = this.current;
					currentBestEstimate = h;
				}
			}
			if (Step ()) {
				break;
			}
			if (this.current == null) {
				break;
			}
		}

		// it ends at -1 only when all iterations are used up, because the post-decrement in the
		// while test runs once more after the last pass.
		if (it < 0 || current == null) {
			if (dumpInvalidRoute) {
                for (Node n = currentBest; n != null; n = n.parent) {
					path.Add (grid.GridToWorld (n.node));
				}
			}
			else {
				path.Add (grid.GridToWorld(start));	
			}
			return false;
		}

		// The path is added from end to start by following parent links, so the caller receives it
		// in reverse order.
		for (Node n = current; n != null; n = n.parent) {
			path.Add (grid.GridToWorld (n.node));
		}

		return true;
	}
	
	/// <summary>
	/// step through a single iteration of AStar
	/// </summary>
	/// <returns>
	/// <c>true</c> if it reached the destination; otherwise, <c>false</c>.
	/// </returns>
	bool Step() {
		++stepsTaken;
		AddSurroundingNodesToOpenList ();

		if (open.Count != 0) {
			// open is kept sorted by ascending f, so index 0 is the best candidate.
			current = open [0];
			open.RemoveAt (0);
			openMap.Remove (current.node);
			closed.Add (current);
			closedMap.Add (current.node, current);
		} else {
			//we couldnt find a path. shortest path is incomplete.
			current = null;
			// Returning false with current == null tells GeneratePath that the open list ran empty
			// and no path exists.
			return false; //actually true but we want to return fail
		}
		
    	if (current.node == end) {
    		return true;
    	}
		return false;
	}

	/// <summary>
	/// Adds the surrounding nodes to open list.
	/// </summary>
	void AddSurroundingNodesToOpenList() {
		int x = current.node.x;
		int y = current.node.y;

		for (int u = -1; u <= 1; ++u) {
			for (int v = -1; v <= 1; ++v) {
				
				if (u == 0 && v == 0) {
					continue;
				}

				GridNode n;
				n.x = x + u;
				n.y = y + v;

				if (!grid.IsAllowed (n)) { //if the node is not walkable
					continue;
				}

				if (closedMap.ContainsKey (n)) {
					continue;
				}

				Node newNode = new Node(n);
				bool isDiag = u != 0 && v != 0;
				
				newNode.parent = current;
				// Diagonal steps cost 1.4, roughly the square root of 2, and straight steps cost
				// 1.
				newNode.g = current.g + (isDiag ? 1.4f : 1f);
				newNode.h = OverrideHeuristic != null ? OverrideHeuristic(newNode.node) : GetHeuristic(newNode.node);
				newNode.f = newNode.g + newNode.h;
				
				//if the node is already in the open list
				int openIndex = -1;
				if (openMap.ContainsKey(n)) {
					openIndex = open.IndexOf(openMap[n]);
				}

				// An open node is replaced by the new one only when the new g is better;
				// the new entry takes the current node as its parent.
				if (openIndex >= 0) {
					if (open[openIndex].g <= newNode.g) {
						continue;
					}
					//remove the old entry
					open.RemoveAt(openIndex);
					openMap.Remove(n);
				}
				
				//add the current Node to the open list neatly
				int listIndex = open.FindIndex( n1 => newNode.f < n1.f );
				if (listIndex < 0) { //new node is the largest f node
					open.Add(newNode);
				} else {
					open.Insert(listIndex, newNode);
				}
				openMap.Add(n, newNode);
				++nodesProcessed;
			}
		}
	}

	/// <summary>
	/// Calculates H
	/// H = distance * k, where k is 'non-uniform cost of moving'
	/// for now the manhattern distance is being used, as explained here: 
	/// http://theory.stanford.edu/~amitp/GameProgramming/Heuristics.html#S4
	/// </summary>
	/// <returns>The heuristic.</returns>
	float GetHeuristic(GridNode node) {
		// Manhattan distance can exceed the real cost of 1.4 per diagonal step, so the returned
		// path may not be the shortest one.
		return Mathf.Abs (end.x - node.x) + Mathf.Abs (end.y - node.y);
	}

	/// <summary>
	/// Resets the state.
	/// </summary>
	void ResetState()
	{
		open.Clear ();
		closed.Clear ();
		openMap.Clear ();
		closedMap.Clear ();
		current = null;
		OverrideHeuristic = null;
	}

	/// <summary>
	/// Finds a node in the provided grid closest to the provided node.
	/// </summary>
	/// <returns>The closest allowed node.</returns>
	public GridNode FindClosestAllowedNode( INavGrid grid, GridNode node )
	{
		GridNode found = node;

		int xS = node.x;
		int yS = node.y;
		
		// Searches strips of growing half-width u on each side, at offsets i from 0 to 4, covering
		// at most 5 cells out from the node; the first allowed cell found is returned.
		for(int i = 0; i < 5; ++i ) {
			
			for(int u = i + 1; u <= 5; ++u) {
				node.y = yS - u;
				node.x = xS - i;
				while(node.y < yS + u) {
					if (grid.IsAllowed(node)) {
						return node;
					}
					++node.y;
				}
				
				node.y = yS - u;
				node.x = xS + i;
				while(node.y < yS + u) {
					if (grid.IsAllowed(node)) {
						return node;
					}
					++node.y;
				}
				
				node.x = xS - u;
				node.y = yS - i;
				while(node.x < xS + u) {
					if (grid.IsAllowed(node)) {
						return node;
					}
					++node.x;
				}
				
				node.x = xS - u;
				node.y = yS + i;
				while(node.x < xS + u) {
					if (grid.IsAllowed(node)) {
						return node;
					}
					++node.x;
				}
				
				
			}
		}
		
		// If nothing is allowed within range, the original blocked node is returned unchanged.
		return found;
	}

}
