/*
 * INavmesh exposes GetNodes, which passes nodes to a cancelable GraphNodeDelegateCancelable
 * callback.
 */
namespace Pathfinding
{
	public interface INavmesh
	{
		void GetNodes(GraphNodeDelegateCancelable del);
	}
}
