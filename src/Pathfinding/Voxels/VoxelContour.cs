/*
 * VoxelContour holds the nverts count, the int arrays verts and rverts, and the reg and area
 * values.
 */
namespace Pathfinding.Voxels
{
	public struct VoxelContour
	{
		public int nverts;
		public int[] verts;
		public int[] rverts;
		public int reg;
		public int area;
	}
}
