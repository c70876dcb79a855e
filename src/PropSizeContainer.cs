/*
 * Holds a prop's footprint size and a pivot offset from its position. GetWorldCorners turns these
 * into the rectangle's world corners.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropSizeContainer : MonoBehaviour
{
	public Vector2 propSize;
	public Vector2 propPivot;
	public bool exclusiveToLockedRooms;

	private static List<Vector3> lightPropPositions;

	public Vector2[] GetWorldCorners(Vector3 position)
	{
		// Order is bottom-left, top-left, top-right, bottom-right. Size 2×1 with zero pivot at
		// (5,5) gives x 4–6 and y 4.5–5.5.
		var corners = new Vector2[4];
		corners[0] = new Vector2(position.x - propSize.x / 2 + propPivot.x, position.y - propSize.y / 2 + propPivot.y);
		corners[1] = new Vector2(position.x - propSize.x / 2 + propPivot.x, position.y + propSize.y / 2 + propPivot.y);
		corners[2] = new Vector2(position.x + propSize.x / 2 + propPivot.x, position.y + propSize.y / 2 + propPivot.y);
		corners[3] = new Vector2(position.x + propSize.x / 2 + propPivot.x, position.y - propSize.y / 2 + propPivot.y);
		return corners;
	}

    public static List<Vector3> lightProps
    {
        get { return lightPropPositions; }
    }

    // Use this for initialization
    void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
