/*
 * Turns the area between a top and a bottom Bezier spline into a grid of points spaced by
 * resolution and stores, for each column, the lowest and highest point inside it, so floor heights
 * can be looked up by x. CalculateFloorNodes builds that grid into serialized fields; GetMinYforX
 * and GetMaxYforX read it, adding the parent room's origin and interpolating between columns.
 * ScaleFloor scales the stored results in place without sampling the splines again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Floor : MonoBehaviour
{
	[SerializeField]
	[HideInInspector]
	private float[] minFloorY;

	[SerializeField]
	[HideInInspector]
	private float[] maxFloorY;

	[SerializeField]
	[HideInInspector]
	private Vector3 topStartVector;

	[SerializeField]
	[HideInInspector]
	private Vector3 topEndVector;

	[SerializeField]
	[HideInInspector]
	private Vector3 bottomStartVector;

	[SerializeField]
	[HideInInspector]
	private Vector3 bottomEndVector;

	[SerializeField]
	[HideInInspector]
	private float floorWidth;

	[SerializeField]
	[HideInInspector]
	private float topY;

	[SerializeField]
	[HideInInspector]
	private float bottomY;

	[SerializeField]
	[HideInInspector]
	private float maxX;

	[SerializeField]
	[HideInInspector]
	private float minX;

	public BezierSpline topSpline;

	public BezierSpline bottomSpline;

	public List<Vector3> topSplineNodeList;

	public List<Vector3> bottomSplineNodeList;

	public List<Vector3> floorNodeList;

	public Room parentRoom;

	public float resolution = 0.05f;

	private Vector3 ScaleByVector(Vector3 v, Vector3 scale)
	{
		return new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z);
	}

	/// <summary>
	/// Multiplies every cached value by scale. A negative factor reverses orderings, so start and
	/// end, min and max, and top and bottom are swapped back into order; a negative x also reverses
	/// the column arrays, and a negative y swaps the min and max arrays. Example with scale (-1, 1,
	/// 1): minX 2 and maxX 6 become -2 and -6, then swap to -6 and -2. The splines and their node
	/// lists are left unscaled.
	/// </summary>
	public void ScaleFloor(Vector3 scale)
	{
		topStartVector = ScaleByVector(topStartVector, scale);
		bottomStartVector = ScaleByVector(bottomStartVector, scale);
		bottomEndVector = ScaleByVector(bottomEndVector, scale);
		topEndVector = ScaleByVector(topEndVector, scale);
		if (topEndVector.x < topStartVector.x)
		{
			Vector3 oldTopEnd = topEndVector;
			topEndVector = topStartVector;
			topStartVector = oldTopEnd;
		}
		if (bottomEndVector.x < bottomStartVector.x)
		{
			Vector3 oldBottomEnd = bottomEndVector;
			bottomEndVector = bottomStartVector;
			bottomStartVector = oldBottomEnd;
		}
		topY *= scale.y;
		bottomY *= scale.y;
		if (topY < bottomY)
		{
			float oldBottomY = bottomY;
			bottomY = topY;
			topY = oldBottomY;
		}
		minX *= scale.x;
		maxX *= scale.x;
		if (maxX < minX)
		{
			float oldMinX = minX;
			minX = maxX;
			maxX = oldMinX;
		}
		if (scale.x < 0f)
		{
			Array.Reverse(minFloorY);
			Array.Reverse(maxFloorY);
		}
		for (int j = 0; j < minFloorY.Length; j++)
		{
			minFloorY[j] *= scale.y;
			maxFloorY[j] *= scale.y;
		}
		if (scale.y < 0f)
		{
			float[] oldMinFloorY = minFloorY;
			minFloorY = maxFloorY;
			maxFloorY = oldMinFloorY;
		}
		for (int i = 0; i < floorNodeList.Count; i++)
		{
			floorNodeList[i] = ScaleByVector(floorNodeList[i], scale);
		}
	}

	public float top
	{
		get
		{
			return topY;
		}
	}

	public float bottom
	{
		get
		{
			return bottomY;
		}
	}

	public float left
	{
		get
		{
			return minX;
		}
	}

	public float right
	{
		get
		{
			return maxX;
		}
	}

	public void CalculateFloorNodes()
	{
		topSplineNodeList = new List<Vector3>();
		bottomSplineNodeList = new List<Vector3>();
		floorNodeList = new List<Vector3>();
		topStartVector = topSpline.GetPoint(0f);
		topEndVector = topSpline.GetPoint(1f);
		bottomStartVector = bottomSpline.GetPoint(0f);
		bottomEndVector = bottomSpline.GetPoint(1f);
		floorWidth = bottomEndVector.x - bottomStartVector.x;
		// Columns come from the bottom spline's width; a width of 1 at resolution 0.05 gives 21
		// entries.
		minFloorY = new float[(int)(floorWidth / resolution) + 1];
		maxFloorY = new float[(int)(floorWidth / resolution) + 1];
		for (int i = 0; i < minFloorY.Length; i++)
		{
			// Sentinel values mark columns where no point lies between the splines.
			minFloorY[i] = 1000000f;
			maxFloorY[i] = -100000f;
		}
		float step = 0.02f;
		topY = -100000f;
		bottomY = 100000f;
		maxX = -100000f;
		minX = 100000f;
		// Samples both splines in steps of 0.02 below t = 1, keeping their nodes and one bounding
		// box shared by both curves.
		for (float t = 0f; t < 1f; t += step)
		{
			Vector3 point = topSpline.GetPoint(t);
			if (point.y < bottomY)
			{
				bottomY = point.y;
			}
			if (point.y > topY)
			{
				topY = point.y;
			}
			if (point.x < minX)
			{
				minX = point.x;
			}
			if (point.x > maxX)
			{
				maxX = point.x;
			}
			topSplineNodeList.Add(point);
			point = bottomSpline.GetPoint(t);
			if (point.y < bottomY)
			{
				bottomY = point.y;
			}
			if (point.y > topY)
			{
				topY = point.y;
			}
			if (point.x < minX)
			{
				minX = point.x;
			}
			if (point.x > maxX)
			{
				maxX = point.x;
			}
			bottomSplineNodeList.Add(point);
		}
		int column = 0;
		// Scans from top to bottom and left to right. A point counts when some top segment
		// spanning its x, widened by resolution, has it on the clockwise side and some bottom
		// segment has it on the other side, so the point lies between the curves. A point can be
		// added once for each matching pair of segments. The column restarts on each row, so it
		// counts x steps from minX.
		for (float y = topY; y > bottomY; y -= resolution)
		{
			column = 0;
			for (float x = minX; x < maxX; x += resolution)
			{
				Vector3 p = new Vector3(x, y, 0f);
				for (int j = 0; j < topSplineNodeList.Count - 1; j++)
				{
					Vector3 topFrom = topSplineNodeList[j];
					Vector3 topTo = topSplineNodeList[j + 1];
					if (!(topFrom.x - resolution < p.x) || !(topTo.x + resolution > p.x) || !Utils.areClockwise(topTo - topFrom, p - topFrom))
					{
						continue;
					}
					for (int k = 0; k < bottomSplineNodeList.Count - 1; k++)
					{
						Vector3 bottomFrom = bottomSplineNodeList[k];
						Vector3 bottomTo = bottomSplineNodeList[k + 1];
						if (bottomFrom.x - resolution < p.x && bottomTo.x + resolution > p.x && !Utils.areClockwise(bottomTo - bottomFrom, p - bottomFrom))
						{
							floorNodeList.Add(p);
							if (column < minFloorY.Length && minFloorY[column] > p.y)
							{
								minFloorY[column] = p.y;
							}
							if (column < maxFloorY.Length && maxFloorY[column] < p.y)
							{
								maxFloorY[column] = p.y;
							}
						}
					}
				}
				column++;
			}
		}
	}

	public float GetMinYforX(float x, bool useLerp = true)
	{
		float localX = x - parentRoom.boundaries.x;
		// Example at resolution 0.05: a local x of 0.125 gives column 2 and t 0.5. At or before
		// column 0 the bottom spline's start height is used, and at or past the last column its
		// end height.
		int column = (int)(localX / resolution);
		if (column <= 0)
		{
			return parentRoom.boundaries.y + bottomStartVector.y;
		}
		if (column >= minFloorY.Length - 1)
		{
			return parentRoom.boundaries.y + bottomEndVector.y;
		}
		if (useLerp)
		{
			float t = (localX - (float)column * resolution) / resolution;
			float y = parentRoom.boundaries.y + Mathf.Lerp(minFloorY[column], minFloorY[column + 1], t);
			if (y > 100f)
			{
				Debug.Log("yhyy " + y + " intX " + column + " / " + minFloorY.Length + " minfloorY[intX] " + minFloorY[column] + " minfloorY[intX+1] " + minFloorY[column + 1] + " t " + t);
			}
			return parentRoom.boundaries.y + Mathf.Lerp(minFloorY[column], minFloorY[column + 1], t);
		}
		return parentRoom.boundaries.y + minFloorY[column];
	}

	public float GetMaxYforX(float x, bool useLerp = true)
	{
		float localX = x - parentRoom.boundaries.x;
		// Same lookup as GetMinYforX, using the top spline's end points and the max array.
		int column = (int)((x - parentRoom.boundaries.x) / resolution);
		if (column <= 0)
		{
			return parentRoom.boundaries.y + topStartVector.y;
		}
		if (column >= maxFloorY.Length - 1)
		{
			return parentRoom.boundaries.y + topEndVector.y;
		}
		if (useLerp)
		{
			float t = (localX - (float)column * resolution) / resolution;
			return parentRoom.boundaries.y + Mathf.Lerp(maxFloorY[column], maxFloorY[column + 1], t);
		}
		return parentRoom.boundaries.y + maxFloorY[column];
	}

	private void Awake()
	{
	}

	private void Update()
	{
	}
}
