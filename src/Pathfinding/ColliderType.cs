/*
 * ColliderType names three collider shapes: sphere, capsule or ray.
 */
namespace Pathfinding
{
	public enum ColliderType
	{
		Sphere,
		Capsule,
		Ray
	}
}
