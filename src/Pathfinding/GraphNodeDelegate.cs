/*
 * GraphNodeDelegate is a callback that receives one GraphNode and returns nothing.
 */
namespace Pathfinding
{
	public delegate void GraphNodeDelegate(GraphNode node);
}
