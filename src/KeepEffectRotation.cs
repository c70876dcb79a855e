using UnityEngine;

/// <summary>
/// Forces a fixed world rotation every frame. Unless keepRotation is set, that rotation is the one
/// the object had at Start. Otherwise the inspector value is used.
/// </summary>
public class KeepEffectRotation : MonoBehaviour {

	public Quaternion rotation;
	public bool keepRotation;

	// Use this for initialization
	void Start () {
        if (!keepRotation)
        {
            rotation = transform.rotation;

        }
	}

	// Update is called once per frame
	void Update () {
		gameObject.transform.rotation = rotation;
	}
}
