using System.Collections.Generic;
using UnityEngine;

namespace AwesomeNamespace
{
    /// <summary>
    /// Uniform Poisson-disk sampling of a rectangle: points no closer than the minimum distance to
    /// each other, spread evenly until no more fit. Draws from UnityEngine.Random, so a seeded
    /// generator gives the same points again.
    /// </summary>
    public static class UniformPoissonDiskSampler
    {
        public const int DefaultPointsPerIteration = 30;

        static readonly float SquareRootTwo = Mathf.Sqrt(2f);

        /// <summary>
        /// The corners may be given in any order.
        /// </summary>
        public static List<Vector2> SampleRectangle(Vector2 topLeft, Vector2 lowerRight, float minimumDistance)
        {
            Vector2 min = new Vector2(Mathf.Min(topLeft.x, lowerRight.x), Mathf.Min(topLeft.y, lowerRight.y));
            Vector2 max = new Vector2(Mathf.Max(topLeft.x, lowerRight.x), Mathf.Max(topLeft.y, lowerRight.y));

            // A cell is small enough to hold at most one point, so each point is kept in its cell.
            float cellSize = minimumDistance / SquareRootTwo;
            int gridWidth = (int)((max.x - min.x) / cellSize) + 1;
            int gridHeight = (int)((max.y - min.y) / cellSize) + 1;
            Vector2?[,] grid = new Vector2?[gridWidth, gridHeight];

            List<Vector2> points = new List<Vector2>();
            List<Vector2> activePoints = new List<Vector2>();

            AddPoint(new Vector2(Random.Range(min.x, max.x), Random.Range(min.y, max.y)), min, cellSize, grid, points, activePoints);

            while (activePoints.Count > 0)
            {
                int listIndex = Random.Range(0, activePoints.Count);
                Vector2 point = activePoints[listIndex];
                bool found = false;

                // New candidates lie in the ring between one and two minimum distances around
                // the point.
                for (int k = 0; k < DefaultPointsPerIteration; k++)
                {
                    float angle = Random.Range(0f, MathHelper.TwoPi);
                    float radius = Random.Range(minimumDistance, 2f * minimumDistance);
                    Vector2 q = new Vector2(point.x + radius * Mathf.Cos(angle), point.y + radius * Mathf.Sin(angle));

                    if (q.x >= min.x && q.x <= max.x && q.y >= min.y && q.y <= max.y && !IsNearAny(q, min, cellSize, minimumDistance, grid))
                    {
                        AddPoint(q, min, cellSize, grid, points, activePoints);
                        found = true;
                        break;
                    }
                }

                // A point with no room left around it is done.
                if (!found)
                {
                    activePoints.RemoveAt(listIndex);
                }
            }

            return points;
        }

        static void AddPoint(Vector2 point, Vector2 min, float cellSize, Vector2?[,] grid, List<Vector2> points, List<Vector2> activePoints)
        {
            points.Add(point);
            activePoints.Add(point);
            grid[(int)((point.x - min.x) / cellSize), (int)((point.y - min.y) / cellSize)] = point;
        }

        /// <summary>
        /// Only the cells up to two away can hold a point closer than the minimum distance.
        /// </summary>
        static bool IsNearAny(Vector2 q, Vector2 min, float cellSize, float minimumDistance, Vector2?[,] grid)
        {
            int cellX = (int)((q.x - min.x) / cellSize);
            int cellY = (int)((q.y - min.y) / cellSize);

            for (int x = Mathf.Max(0, cellX - 2); x <= Mathf.Min(grid.GetLength(0) - 1, cellX + 2); x++)
            {
                for (int y = Mathf.Max(0, cellY - 2); y <= Mathf.Min(grid.GetLength(1) - 1, cellY + 2); y++)
                {
                    if (grid[x, y].HasValue && (grid[x, y].Value - q).sqrMagnitude < minimumDistance * minimumDistance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
