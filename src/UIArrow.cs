/*
 * A component whose Start and Update bodies are empty, so it does nothing per frame.
 */
using UnityEngine;

public class UIArrow : MonoBehaviour {
	

	void Start () {
	
	}
	

	void Update () {
	
	}
}
