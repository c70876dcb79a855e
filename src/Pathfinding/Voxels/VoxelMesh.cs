/*
 * VoxelMesh holds an Int3 verts array and an int tris array.
 */
namespace Pathfinding.Voxels
{
	public struct VoxelMesh
	{
		public Int3[] verts;
		public int[] tris;
	}
}
