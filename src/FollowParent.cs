using UnityEngine;

/// <summary>
/// Copies the parent's world position plus offSet every frame. It does not follow rotation, and it
/// does nothing while parent is null.
/// </summary>
public class FollowParent : MonoBehaviour {

	public Transform parent;

	public bool ignoreZ;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(parent != null)
		{
			if(ignoreZ)
				transform.position = new Vector3(parent.transform.position.x,parent.transform.position.y,transform.position.z)+offSet;
			else
				transform.position = parent.transform.position + offSet;
		}
	}
	public Vector3 offSet=Vector3.zero;
}
