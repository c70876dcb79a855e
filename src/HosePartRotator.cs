/*
 * Each frame, unless the game manager reports a pause, turns this transform about z to point along
 * the line from its target, flipped 180 degrees about y when the parent's rotation has a nonzero
 * y.
 */
using UnityEngine;

public class HosePartRotator : MonoBehaviour {
	public Transform target;
	public Transform parent;
	private Transform myTransform;
	
	private void Awake()
	{
		myTransform = transform;
	}
	
	private void Update()
    {
		if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.paused) {
			return;
		}
        RotateTowards(target.position);
    }

	public void RotateTowards(Vector3 position)
	{
		bool isFlipped = parent != null && parent.rotation.y != 0f;
		Vector2 direction = myTransform.position - position;
		direction.Normalize();
		float angle = Mathf.Atan2(direction.y, direction.x);
		// The angle goes from radians to degrees, plus 90, so a target straight below gives
		// atan2(1, 0): 90 + 90 = 180.
		angle = 90f + 57.29578f * angle;
		myTransform.rotation = Quaternion.Euler(0f, (!isFlipped) ? 0f : 180f, angle);
	}
}
