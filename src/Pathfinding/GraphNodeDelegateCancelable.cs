/*
 * GraphNodeDelegateCancelable is a per-node callback like GraphNodeDelegate, but it returns a
 * bool.
 */
namespace Pathfinding
{
	public delegate bool GraphNodeDelegateCancelable(GraphNode node);
}
