/*
 * A hose node held between two spring joints. When lockable, Awake records its own local position
 * and its right neighbour's, then locks at once. Lock(true) makes both bodies kinematic and snaps
 * them back to those positions; Lock(false) only frees them to physics.
 */
using UnityEngine;

public class HosePart : MonoBehaviour {
	
	public SpringJoint2D LeftJoint;
	public SpringJoint2D RightJoint;
	
	public bool lockable;
	
	private Vector3 lockPosition;
	private Vector3 lockPositionConnected;
	
	void Awake()
	{
		if(lockable)
		{
			lockPosition = transform.localPosition;
			lockPositionConnected = RightJoint.connectedBody.transform.localPosition;
			Lock(true);
		}
	}
	
	public void SetValues(float distance, float damp, float freq){
		LeftJoint.distance = distance;
		LeftJoint.frequency = freq;
		LeftJoint.dampingRatio = damp;
		
		RightJoint.distance = distance;
		RightJoint.frequency = freq;
		RightJoint.dampingRatio = damp;
	}
	
	public void Lock(bool lockThis)
	{
		rigidbody2D.isKinematic = lockThis;
		RightJoint.connectedBody.isKinematic = lockThis;
		
		if(lockThis)
		{
			transform.localPosition = lockPosition;
			RightJoint.connectedBody.transform.localPosition = lockPositionConnected;
		}
	}
}
