/*
 * RVO Line is a 2D line stored as a point plus a direction vector.
 */
using UnityEngine;
namespace Pathfinding.RVO
{
	public struct Line
	{
		public Vector2 point;
		public Vector2 dir;
	}
}
