/*
 * Holds one z depth and the game objects placed at it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomLayer
{
	public const float layerResolution = 0.001f;

	public List<GameObject> itemList;
	public float layerZ;
	
	public RoomLayer(float z) 
	{
		itemList = new List<GameObject>();
		layerZ = z;
	}
}
