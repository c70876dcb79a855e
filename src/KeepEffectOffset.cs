using UnityEngine;

/// <summary>
/// Holds the object at the parent's world position plus offset, with world rotation always
/// identity. Without a parent it does nothing.
/// </summary>
public class KeepEffectOffset : MonoBehaviour {
	public Vector3 offset=Vector3.zero;

	// Use this for initialization
	void Start () {
		RefreshPosition();
	}

	void RefreshPosition (){
		Transform t=gameObject.transform;
		if (t.parent!=null){
			t.position=t.parent.position+offset;
			t.rotation=Quaternion.identity;
		}
	}

	// Update is called once per frame
	void Update () {
		RefreshPosition();
	}
}
