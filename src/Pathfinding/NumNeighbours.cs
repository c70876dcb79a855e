/*
 * NumNeighbours chooses whether a node connects to four or eight neighbours.
 */
namespace Pathfinding
{
	public enum NumNeighbours
	{
		Four,
		Eight
	}
}
