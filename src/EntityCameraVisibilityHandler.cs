using UnityEngine;

public class EntityCameraVisibilityHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnBecameVisible () {
		// Keeps a global count of rendered entities; each increment is paired with a decrement on
		// becoming invisible.
		Entity.numEntitiesVisible ++;
	}
	
	void OnBecameInvisible () {
		Entity.numEntitiesVisible --;
	}
}
