/*
 * On Start, sets only the object's z position to a fixed offset.
 */
using UnityEngine;

public class PlaceObjectsOnWalls : MonoBehaviour {

	float offset = 0.089f;

	void Start () {

		var pos = transform.position;
		pos.z = offset;
		transform.position = pos;
	}
}
