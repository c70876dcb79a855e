/*
 * Logs a console message whenever this component is enabled or disabled.
 */
using UnityEngine;

public class ActualTestScript : MonoBehaviour {
	void OnEnable() {
		Debug.Log("Enabloiduin");
	}

	void OnDisable() {
		Debug.Log("Disabloiduin");
	}
}
