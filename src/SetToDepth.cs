/*
 * At Start, sets world z to either the local z or a fixed depth, keeping x and y.
 */
using UnityEngine;

public class SetToDepth : MonoBehaviour {
	
	public float depth;
	public bool useRelativeDepth = true;
	
	void Start () {
		Vector3 objPosition = transform.position;
		objPosition.z = useRelativeDepth ? transform.localPosition.z : depth;
		transform.position = objPosition;
	}
}
