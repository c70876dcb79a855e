/*
 * Each frame, draws a debug cross joining opposite edges of the attached camera's view.
 */
using UnityEngine;

public class CameraBoundsTest : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
		var sides = NGUITools.GetSides(GetComponent<Camera>());
		
		Debug.DrawLine(sides[0], sides[2]);
		Debug.DrawLine(sides[1], sides[3]);

	}
}
