/*
 * Every frame, places bulletObject on the Origin–Target line at fraction distanceFromTarget (0 at
 * Origin, 1 at Target), aligned with that line.
 */
using UnityEngine;

public class AngleTest : MonoBehaviour {

	
	public GameObject bulletObject;
	public Transform Target;
	public Transform Origin;

	[Range(0,1)]
	public float distanceFromTarget = 0.5f;

	void Start () {
	}
	
	void Update () {
		var origin = Origin.position;
		var target = Target.position;
		
		var finalTargetPos = Vector3.Lerp(origin, target, distanceFromTarget);
		

		var relativePos = finalTargetPos - origin;
		float angle = Mathf.Atan2(relativePos.y, relativePos.x) * Mathf.Rad2Deg;

		// The extra -90° yaw turns the object so its local x axis, rather than its forward axis,
		// points along the line.
		var rotation = Quaternion.LookRotation(relativePos, Vector3.up) * Quaternion.Euler(0, -90, 0);

		bulletObject.transform.rotation = rotation;
		bulletObject.transform.position = finalTargetPos;
	}
}
