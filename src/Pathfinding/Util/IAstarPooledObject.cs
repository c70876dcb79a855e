/*
 * Pooled objects implement a single OnEnterPool callback.
 */
namespace Pathfinding.Util
{
	public interface IAstarPooledObject
	{
		void OnEnterPool();
	}
}
