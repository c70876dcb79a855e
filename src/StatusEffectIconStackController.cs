/*
 * Declares a Unity component whose Start and Update hooks contain no code.
 */
using UnityEngine;

public class StatusEffectIconStackController : MonoBehaviour {

	void Start() {
	}

	void Update() {
	}
}
