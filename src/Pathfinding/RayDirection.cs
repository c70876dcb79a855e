/*
 * RayDirection sets which way a ray is cast: up, down or both.
 */
namespace Pathfinding
{
	public enum RayDirection
	{
		Up,
		Down,
		Both
	}
}
