/*
 * Kicks this node's rigidbody against its parent's horizontal motion when the parent's x
 * acceleration exceeds 10. Velocity and acceleration are estimated from frame-to-frame position
 * changes.
 */
using UnityEngine;

public class HosePartMomentum : MonoBehaviour 
{
	
	public Transform parent;
	private Transform myTransform;
	
	private Vector2 previousPos;
	
	private Vector2 previousDelta;
	
	void Awake()
	{
		myTransform = transform;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(GameManager.instance != null && GameManager.instance.paused) { return; }
		
		Vector2 newPos = parent.position;
		
		Vector2 currentVelocity = (newPos - previousPos) / Time.deltaTime;
		
		Vector2 currentAccel = (currentVelocity - previousDelta) / Time.deltaTime;
		
		float v2 = currentAccel.magnitude;
		
		// While the parent is still, the previous values are not updated, so the next motion is
		// measured from the last frame in which it moved.
		if(currentVelocity.magnitude == 0){
			return;
		}
		
		if(v2 != 0f && currentAccel.x > 10)
		{
			Vector2 kickDir = currentVelocity.normalized;
			
			kickDir.y = 0;
			
			if(float.IsNaN(kickDir.x) || kickDir.x < -20f || kickDir.x > 20f)
			{
				return;
			}
			
			// The kick is half a unit opposite the horizontal part of the movement direction.
			// Movement straight to the right sets the velocity to (-0.5, 0).
			rigidbody2D.velocity = -0.5f * kickDir;
		}
		
		previousDelta = currentVelocity;
		previousPos = newPos;
	}
}
