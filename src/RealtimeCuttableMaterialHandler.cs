/*
 * Passes a clipping rectangle to this sprite's material on Start. It finds the room at the middle
 * of the parent prop's area and insets that room's boundaries by a tenth of its wall thickness on
 * every side. The result goes to _CutRect as (minX, minY, maxX, maxY).
 */
using UnityEngine;

public class RealtimeCuttableMaterialHandler : MonoBehaviour
{
	UnityEngine.Material material;
	public PropSizeContainer parentRoomSize;
	// Use this for initialization
	void Start()
	{

		material = this.gameObject.GetComponent<SpriteRenderer>().material;
		// Unlike GetWorldCorners, the rectangle here starts at position plus pivot, so the middle
		// is that point plus half the size.
		Vector3 posOne = parentRoomSize.gameObject.transform.position + new Vector3(parentRoomSize.propPivot.x, parentRoomSize.propPivot.y);
		Vector3 posTwo = parentRoomSize.gameObject.transform.position + new Vector3(parentRoomSize.propPivot.x, parentRoomSize.propPivot.y) + new Vector3(parentRoomSize.propSize.x, parentRoomSize.propSize.y);
		Vector3 middle = posOne + (posTwo - posOne) / 2f;
		var room = ((GameMap)MonoSingleton<IMap>.instance).GetRoom(middle);
		var rect = room.boundaries;
		// Wall thickness 2 insets each edge by 0.2.
		material.SetVector("_CutRect", new UnityEngine.Vector4(rect.x + room.thicknessOfWalls * 0.1f, rect.y + room.thicknessOfWalls * 0.1f, (rect.x + rect.width) - room.thicknessOfWalls * 0.1f, (rect.y + rect.height) - room.thicknessOfWalls * 0.1f));
	}

	// Update is called once per frame
	void Update()
	{

	}
}
