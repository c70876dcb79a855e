/*
 * IUpdatableGraph applies a GraphUpdateObject through UpdateAreaInit and UpdateArea, and
 * CanUpdateAsync reports its GraphUpdateThreading mode.
 */
namespace Pathfinding
{
	public interface IUpdatableGraph
	{
		void UpdateArea(GraphUpdateObject o);
		void UpdateAreaInit(GraphUpdateObject o);
		GraphUpdateThreading CanUpdateAsync(GraphUpdateObject o);
	}
}
