/*
 * A component whose Start and Update bodies are empty, so it does nothing per frame.
 */
using UnityEngine;

public class UICharacterInfoWindow : MonoBehaviour {

	void Start () {
	
	}
	

	void Update () {
	
	}
}
