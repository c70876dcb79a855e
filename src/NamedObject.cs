/*
 * Registers itself with its parent GameEntity at Start, but only when a parent and a non-empty
 * name are both set.
 */
using UnityEngine;

public class NamedObject : MonoBehaviour {
	public GameEntity parent;
	public string objectName;

	// Use this for initialization
	void Start () {
		if (parent != null && !string.IsNullOrEmpty (objectName)) {
			parent.RegisterNamedObject (this);
		}
	}

}
