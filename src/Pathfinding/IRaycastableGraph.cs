/*
 * IRaycastableGraph tests a segment from start to end against the graph, and each overload adds
 * one more option.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Pathfinding
{
	public interface IRaycastableGraph
	{
		bool Linecast(Vector3 start, Vector3 end);
		/// <summary>
		/// The options are a GraphNode hint, a GraphHitInfo result and a trace list of nodes.
		/// </summary>
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint);
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace);
	}
}
